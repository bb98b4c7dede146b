// The platform's part, done with the stand-in of stubs/: loads the six modules, builds and saves
// the entities of one job from the command line, runs the tasks once and prints the series.
using System.Globalization;
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Module;
using FendaVia.Influx.Radcast;
using FendaVia.Influx.Radcast.MeteoFrance;
using FendaVia.Influx.Radcast.MeteoFrance.Arome;
using FendaVia.Influx.Radcast.MeteoFrance.ETP;
using FendaVia.Influx.Radcast.MeteoFrance.Pluvio;
using FendaVia.Influx.Spatial;
using Lordetro.Em2s.Application.BuildingBlocks;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Configuration.Services;

// Parsing and formatting that fall back to the current culture, such as Convert.ChangeType in
// Configure and interpolated numbers, then read and write "0.25" with a dot on any machine.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
string[] jobs = ["calamar", "calamar-zip", "panthere", "arome", "etp", "pluvio", "forecast", "meteoblue-files", "meteoblue-ftp", "meteoblue-web"];
// The job name must match one entry exactly, with the same case; otherwise the usage goes to the
// error stream and the exit code is 2.
if (args.Length == 0 || !jobs.Contains(args[0]))
{
    Console.Error.WriteLine("usage: <" + string.Join("|", jobs) + "> [NAME=VALUE ...] [GRID MODELS PARAMETERS]");
    return 2;
}

string job = args[0];
// Split with a count of 2 keeps any further '=' in the value, so "Url=a=b" gives the name "Url"
// and the value "a=b". Take removes each setting it consumes, so whatever remains later is
// reported as unknown.
var settings = args.Skip(1).Where(a => a.Contains('=')).Select(a => a.Split('=', 2)).ToList();
// The positional arguments are read only by AddMeteoBlue; the other jobs ignore them.
var plain = args.Skip(1).Where(a => !a.Contains('=')).ToArray();

// 1. Modules and configuration forms
InfluxModule[] modules = [new AromeModule(), new CalarmarModule(), new EtpModule(), new MeteoBlueModule(), new PanthereModule(), new PluvioModule()];
// Holds the dependency types already initialized, so a dependency shared by several modules is
// initialized once. Listed modules are not added to it.
var initialized = new HashSet<Type>();
// Shared by every module's form builders, which add the fields they show per entity type.
var formMetadata = new FormMetadataService();
foreach (InfluxModule module in modules)
{
    Initialize(module);
}

foreach (var (type, fields) in formMetadata.ShownFields)
{
    Console.WriteLine($"form {type.Name}: {string.Join(", ", fields)}");
}

// 2. Entities of the job, saved through the repository, then validated
var store = new EntityStore();
var repository = store.Repository;
InfluxDataConnector connector;
switch (job)
{
    case "calamar":
        connector = AddSeries(new CalamarConnector(), new SpatialTimeSeries { Source = new CalamarSource() });
        break;
    case "calamar-zip":
        connector = AddSeries(new CalamarConnector(), new SpatialTimeSeries { Source = new CalamarZipSource() });
        break;
    case "panthere":
        connector = AddSeries(new PanthereConnector(), new SpatialTimeSeries { Source = new PanthereSource() });
        break;
    case "arome":
        connector = AddSeries(new AromeConnector(), new SpatialTimeSeries { Source = new AromeSource() });
        break;
    case "etp":
        connector = AddSeries(new EtpConnector(), new ScalarTimeSeries { Source = new EtpSource() });
        break;
    case "pluvio":
        connector = AddSeries(new PluvioConnector(), new ScalarTimeSeries { Source = new PluvioSource() });
        break;
    case "forecast":
        var forecast = new WeatherForecastConnector { Name = job };
        // The station is taken out of the settings before Configure runs, so it becomes a saved
        // entity rather than a string passed to Convert.
        string stationName = Take("WeatherStation");
        if (stationName != null)
        {
            forecast.WeatherStation = new WeatherStation { Name = stationName };
            repository.Add(forecast.WeatherStation);
        }

        connector = Configure(forecast);
        repository.Add(connector);
        break;
    default:
        // Only the three meteoblue jobs reach here, since the job name was checked on entry.
        connector = AddMeteoBlue();
        break;
}

// Only the first leftover setting is named. A misspelt name or a name given twice both end here,
// with exit code 2.
if (settings.Count > 0)
{
    Console.Error.WriteLine("unknown setting: " + settings[0][0]);
    return 2;
}

// Required for the connector to run, because the task list below keeps only the scheduled entities
// whose scheduler is enabled.
connector.InfluxScheduler.Enable = true;

List<ObjectValidationError> errors = store.Validate();
if (errors.Count > 0)
{
    errors.ForEach(e => Console.WriteLine("configuration error: " + e));
    return 1;
}

// 3. Loading, starting and one run of each task
store.Load();
// One context is shared by all modules, so the tasks they register through it are gathered in a
// single list and run after the scheduled entities.
var starting = new ModuleStartingContext(store);
modules.ForEach(m => m.Starting(starting));
// Each scheduled task is cast to InfluxEntity for its name, so a scheduled task that is not an
// entity throws here. Concat is lazy, so the registered tasks are read while the loop runs.
var tasks = store.GetEntities<IScheduledTask>().Where(t => t.InfluxScheduler.Enable).Select(t => (((InfluxEntity)t).Name, (ITask)t))
    .Concat(starting.TaskRegistrationService.Tasks.Select(t => (t.Name, t.Task)));
// Keeps only the first exception. The later tasks still run, and the series are printed before the
// failure is reported with exit code 1.
Exception failure = null;
foreach (var (name, task) in tasks)
{
    Console.WriteLine($"run {name} ({task.GetType().Name})");
    try
    {
        // Each run gets a fresh context named after the task.
        task.Execute(new TaskExecutionContext(store, name));
    }
    catch (Exception exception)
    {
        failure ??= exception;
    }
}

// 4. The series and their samples
var series = store.Entities.OfType<InfluxEntity>().Select(e => (e.Name, Entity: e))
    .Concat(store.GetEntities<WeatherStation>().Select(s => (s.Name + " precipitation", Entity: (InfluxEntity)s.PrecipitationTimeSeries)));
// Covers every entity in the store, plus each weather station's precipitation series under
// "<station> precipitation". Entities that are not series, and stations without a series (null),
// match neither type test and print nothing.
foreach (var (name, entity) in series)
{
    if (entity is TimeSeriesBase<double> scalar)
    {
        Print(name, scalar.Source, s => s.Value.ToString(CultureInfo.InvariantCulture));
    }
    else if (entity is TimeSeriesBase<SpatialField> spatial)
    {
        Print(name, spatial.Source, s => $"{s.Value.XLength}x{s.Value.YLength} sum={Sum(s.Value).ToString(CultureInfo.InvariantCulture)}");
    }
}

if (failure != null)
{
    Console.WriteLine("run failed: " + failure.Message);
    return 1;
}

return 0;

// Dependencies are handled depth first, each from a new instance made through its parameterless
// constructor. The type is added to the set before recursing, so a cycle such as A needing B and B
// needing A stops at the second visit.
void Initialize(InfluxModule module)
{
    foreach (var dependency in module.GetType().GetCustomAttributes<ModuleDependencyAttribute>().Where(d => initialized.Add(d.ModuleType)))
    {
        Initialize((InfluxModule)Activator.CreateInstance(dependency.ModuleType));
    }

    var context = new RuntimeInitializationContext();
    module.Initialize(context);
    var options = context.Features.ConfiguratorOptions;
    Console.WriteLine($"module {module.GetType().Name}: objects {string.Join(", ", options.Objects.Select(t => t.Name))}; entity assemblies {options.EntityAssemblies.Count}; form builders {string.Join(", ", options.FormMetadataBuilders.Select(t => t.Name))}");
    // Each registered builder type is instantiated and records its shown fields into the shared
    // formMetadata.
    options.FormMetadataBuilders.ForEach(b => ((IFormMetadataBuilder)Activator.CreateInstance(b)).Configure(formMetadata));
}

// Sets the [ConfigurationPersistable] members named by the settings.
T Configure<T>(T target)
{
    // Uses the runtime type rather than T, so a provider's derived properties are found. Only
    // writable properties marked ConfigurationPersistable qualify, and the setting name must equal
    // the property name exactly.
    foreach (PropertyInfo property in target.GetType().GetProperties().Where(p => p.IsDefined(typeof(ConfigurationPersistableAttribute)) && p.CanWrite))
    {
        string value = Take(property.Name);
        if (value != null)
        {
            Type type = property.PropertyType;
            // TimeSpan takes text such as "00:05:00", and Location takes "LAT,LON", so "45.2,5.7"
            // gives latitude 45.2 and longitude 5.7. A value with one part throws
            // IndexOutOfRangeException. Other types go through Convert.ChangeType, which suits
            // IConvertible targets such as string, int, double and bool.
            string[] parts = value.Split(',');
            property.SetValue(target,
                type == typeof(TimeSpan) ? TimeSpan.Parse(value, CultureInfo.InvariantCulture)
                : type == typeof(Location) ? new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture))
                : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }
    }

    return target;
}

string Take(string name)
{
    // With a repeated name only the first occurrence is taken, and the rest are left as unknown. A
    // missing name gives null, and removing null changes nothing.
    var setting = settings.FirstOrDefault(s => s[0] == name);
    settings.Remove(setting);
    return setting?[1];
}

InfluxDataConnector AddSeries<TValue>(InfluxDataConnector dataConnector, TimeSeriesBase<TValue> timeSeries)
{
    dataConnector.Name = job;
    timeSeries.Name = job + " series";
    // The source is configured before the connector, so a setting naming a property both have goes
    // to the source only.
    Configure(timeSeries.Source);
    Configure(dataConnector);
    // The link is set after Configure, so no setting can replace it. A source type without a
    // DataConnector property makes GetProperty return null, and this line then throws.
    timeSeries.Source.GetType().GetProperty("DataConnector").SetValue(timeSeries.Source, dataConnector);
    repository.Add(dataConnector);
    repository.Add(timeSeries);
    return dataConnector;
}

// Grid "LAT,LON,STEP,COLUMNS,ROWS" (lower-left corner), models "A,B", parameters "p,q".
InfluxDataConnector AddMeteoBlue()
{
    // Throws rather than returning exit code 2, so a wrong count ends the process with an
    // unhandled exception.
    if (plain.Length != 3)
    {
        throw new ArgumentException("meteoblue jobs take GRID MODELS PARAMETERS");
    }

    // For "45,5,0.25,4,3" the lower-left corner is (45, 5), with steps of 0.25 degrees, 4 columns
    // and 3 rows. The counts are truncated by the cast, so 4.9 gives 4, and fewer than five values
    // throw.
    double[] g = plain[0].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
    var grid = new RectangularRegularySpacedSpatialGrid(new Location(g[0], g[1]), g[2], (int)g[3], (int)g[4]) { Name = "grid" };
    MeteoBlueConnectorProvider provider = job switch
    {
        "meteoblue-files" => new MeteoBlueConnectorFileProvider(),
        "meteoblue-ftp" => new MeteoBlueConnectorFTPFileProvider(),
        _ => new MeteoBlueConnectorWebServiceProvider()
    };
    // The provider is configured before the connector, with the same first-taker rule for shared
    // setting names.
    var meteoBlue = new MeteoBlueConnector { Name = job, Grid = grid, Provider = Configure(provider) };
    var group = new MeteoBlueParameterGroup { Name = "parameters" };
    repository.Add(grid);
    repository.Add(Configure(meteoBlue));
    // Each parameter name also becomes a StandardQuantity of the same name, which is saved before
    // the parameter that refers to it.
    foreach (string name in plain[2].Split(','))
    {
        var parameter = new MeteoBlueParameter { Name = name, ParameterName = name, Quantity = new StandardQuantity { Name = name } };
        repository.Add(parameter.Quantity);
        repository.Add(parameter);
        group.MeteoBlueParameters.Add(parameter);
    }

    repository.Add(group);
    repository.Add(new MeteoBlueEntity { Name = job, Connector = meteoBlue, Grid = grid, ParameterGroup = group, Models = plain[1].Split(',').ToList() });
    return meteoBlue;
}

static void Print<TValue>(string name, TimeSeriesDataConnectorSource<TValue> source, Func<DataSample<TValue>, string> value)
{
    // A null source prints as zero samples. The first and last times come from Min and Max, not
    // from list order.
    var samples = source?.Samples ?? [];
    Console.WriteLine($"series {name}: {samples.Count} samples" + (samples.Count == 0 ? string.Empty
        : $", first {samples.Min(s => s.Time):u}, last {samples.Max(s => s.Time):u}, forecast reference {source.ForecastReferenceTime:u}"));
    foreach (DataSample<TValue> sample in samples)
    {
        Console.WriteLine($"  {sample.Time:u} {value(sample)}");
    }
}

static double Sum(SpatialField field)
{
    double sum = 0;
    for (int x = 0; x < field.XLength; x++)
    {
        for (int y = 0; y < field.YLength; y++)
        {
            // Empty (null) cells count as 0. The total is rounded to 6 decimals, so 0.1 + 0.2
            // prints as 0.3 rather than 0.30000000000000004.
            sum += field[x, y] ?? 0;
        }
    }

    return Math.Round(sum, 6);
}
