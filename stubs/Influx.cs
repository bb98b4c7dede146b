// Stand-in for the data platform (not the platform itself): its entity base, environment, proxy
// settings, connector entities and spatial grids.
using System.Net;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx
{
    public abstract class InfluxEntity
    {
        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; set; }

        public InfluxEntity Parent { get; set; }

        /// <summary>Runs the entity's validation hook.</summary>
        public void Validate(IObjectValidationContext context) => OnValidate(context);

        protected internal virtual void OnValidate(IObjectValidationContext context)
        {
        }

        /// <summary>Called when the entity is saved through the repository.</summary>
        protected internal virtual void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
        }
    }

    public interface IInfluxEntitySaveChangesContext
    {
        EntityRepository Repository { get; }

        IEnumerable<T> GetChildren<T>(Guid parentId);
    }

    public static class InfluxEnvironment
    {
        /// <summary>The platform's working folder for downloads; created when asked for.</summary>
        public static string TempDirectory => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Influx")).FullName;
    }

    /// <summary>The machine-wide proxy, taken from the HTTP_PROXY environment variable.</summary>
    public class InternetProxyConfiguration
    {
        public bool UseProxy { get; private set; }

        public IWebProxy WebProxy { get; private set; }

        public static InternetProxyConfiguration GetConfiguration()
        {
            string address = Environment.GetEnvironmentVariable("HTTP_PROXY");
            return string.IsNullOrEmpty(address)
                ? new InternetProxyConfiguration()
                : new InternetProxyConfiguration { UseProxy = true, WebProxy = new WebProxy(address) };
        }
    }
}

namespace FendaVia.Influx.Entities
{
    public class InfluxSchedulerConfiguration
    {
        public bool Enable { get; set; }
    }

    public abstract class InfluxDataConnector : DataConnector
    {
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }
    }

    public class WeatherStation : InfluxEntity
    {
        public ScalarTimeSeries PrecipitationTimeSeries { get; set; }
    }
}

namespace FendaVia.Influx.Spatial
{
    public class SpatialCell
    {
        public int Column { get; set; }

        public int Row { get; set; }

        public Location Center { get; set; }
    }

    public abstract class SpatialGridInflux : InfluxEntity
    {
        public int Columns { get; protected set; }

        public int Rows { get; protected set; }

        public SpatialCell[] Cells { get; protected set; }
    }

    public abstract class RectangularSpatialGrid : SpatialGridInflux
    {
    }

    /// <summary>Columns x rows square cells of <c>step</c> degrees from the lower-left corner.</summary>
    public class RectangularRegularySpacedSpatialGrid : RectangularSpatialGrid
    {
        public RectangularRegularySpacedSpatialGrid(Location lowerLeftCorner, double step, int columns, int rows)
        {
            Columns = columns;
            Rows = rows;
            Cells = Enumerable.Range(0, columns * rows)
                .Select(i => new SpatialCell
                {
                    Column = i % columns,
                    Row = i / columns,
                    Center = new Location(lowerLeftCorner.Latitude + ((i / columns) + 0.5) * step, lowerLeftCorner.Longitude + ((i % columns) + 0.5) * step)
                })
                .ToArray();
        }
    }
}
