// Stand-in for the data platform (not the platform itself): task execution contexts, progress,
// the compute dispatcher and the task registration.
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution.TasksManagement;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Execution
{
    public interface IInfluxTaskExecutionContext
    {
        EntityStore EntityStore { get; }

        IComputeDispatcherFactory ComputeDispatcherFactory { get; }

        TaskProgress Progress { get; }

        CancellationToken CancellationToken { get; }

        DateTime CurrentTime { get; }
    }

    /// <summary>The context of one task run, at the time it is created.</summary>
    public class TaskExecutionContext : IInfluxTaskExecutionContext
    {
        public TaskExecutionContext(EntityStore entityStore, string taskName, CancellationToken cancellationToken = default)
        {
            EntityStore = entityStore;
            Progress = new TaskProgress(taskName);
            CancellationToken = cancellationToken;
        }

        public EntityStore EntityStore { get; }

        public ComputeDispatcherFactory ComputeDispatcherFactory { get; } = new ComputeDispatcherFactory();

        IComputeDispatcherFactory IInfluxTaskExecutionContext.ComputeDispatcherFactory => ComputeDispatcherFactory;

        public TaskProgress Progress { get; }

        public CancellationToken CancellationToken { get; }

        public DateTime CurrentTime { get; } = DateTimeHelper.UtcNowInSeconds;
    }

    /// <summary>Records the operations, progress and sub-tasks that a task reports.</summary>
    public class TaskProgress
    {
        public TaskProgress(string name, int weight = 1)
        {
            Name = name;
            Weight = weight;
        }

        public string Name { get; }

        public int Weight { get; }

        public double Progress { get; private set; }

        public bool Ended { get; private set; }

        public List<string> Operations { get; } = new List<string>();

        public List<TaskProgress> SubTasks { get; } = new List<TaskProgress>();

        public void ReportOperation(string operation) => Operations.Add(operation);

        public void ReportProgress(double progress, string operation = null)
        {
            Progress = progress;
            if (operation != null)
            {
                ReportOperation(operation);
            }
        }

        public void ReportEnd()
        {
            Progress = 100;
            Ended = true;
        }

        public TaskProgress CreateSubTask(string name, int weight = 1)
        {
            var subTask = new TaskProgress(name, weight);
            SubTasks.Add(subTask);
            return subTask;
        }
    }

    public interface IComputeDispatcherFactory
    {
        IComputeDispatcher Create(string name);
    }

    /// <summary>Keeps what each dispatcher dispatched when it was disposed.</summary>
    public class ComputeDispatcherFactory : IComputeDispatcherFactory
    {
        public List<ComputeRequest> Dispatched { get; } = new List<ComputeRequest>();

        public IComputeDispatcher Create(string name) => new ComputeDispatcher(name, Dispatched);

        private sealed class ComputeDispatcher : IComputeDispatcher
        {
            private readonly string name;
            private readonly List<ComputeRequest> dispatched;
            private readonly List<ComputeRequest> pending = new List<ComputeRequest>();

            public ComputeDispatcher(string name, List<ComputeRequest> dispatched)
            {
                this.name = name;
                this.dispatched = dispatched;
            }

            public void AppendObservedAndForecastCompute<T>(IEnumerable<DataSample<T>> samples, DateTime forecastReferenceTime, TimeSeriesBase<T> timeSeries)
            {
                var times = samples.Select(s => s.Time).ToList();
                if (times.Count > 0)
                {
                    pending.Add(new ComputeRequest(name, "ObservedAndForecast", timeSeries, times.Min(), times.Max(), forecastReferenceTime));
                }
            }

            public void AppendObservedCompute<T>(DateTime start, DateTime end, TimeSeriesBase<T> timeSeries) =>
                pending.Add(new ComputeRequest(name, "Observed", timeSeries, start, end, null));

            public void Dispose()
            {
                dispatched.AddRange(pending);
                pending.Clear();
            }
        }
    }

    public interface ITaskRegistrationService
    {
        void RegisterTask(string name, ITask task, TaskConfiguration configuration);
    }

    public class TaskRegistrationService : ITaskRegistrationService
    {
        public List<(string Name, ITask Task, TaskConfiguration Configuration)> Tasks { get; } = new List<(string, ITask, TaskConfiguration)>();

        public void RegisterTask(string name, ITask task, TaskConfiguration configuration) => Tasks.Add((name, task, configuration));
    }

    public class TaskConfiguration
    {
        public TaskConfiguration(InfluxSchedulerConfiguration scheduler)
        {
            Scheduler = scheduler;
        }

        public InfluxSchedulerConfiguration Scheduler { get; }

        public bool AllowConcurrentExecution { get; set; }

        public bool RunImmediatelyAfterStartup { get; set; }

        public bool DisplayTraceOfStartAndEnd { get; set; }
    }
}

namespace FendaVia.Influx.Execution.TasksManagement
{
    public interface ITask
    {
        void Execute(IInfluxTaskExecutionContext context);
    }

    public interface IScheduledTask : ITask
    {
        InfluxSchedulerConfiguration InfluxScheduler { get; set; }
    }

    public static class TaskExecutionHelper
    {
        /// <summary>Runs the action and records the run, with its fault before rethrowing it.</summary>
        public static void ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(DataConnector connector, IInfluxTaskExecutionContext context, Action<IInfluxTaskExecutionContext> action)
        {
            ExecutionRepository repository = context.EntityStore.GetService<ExecutionRepository>();
            DateTime start = DateTimeHelper.UtcNowInSeconds;
            try
            {
                action(context);
                repository.Runs.Add(new ConnectorRun(connector.Name, start, DateTimeHelper.UtcNowInSeconds, null));
            }
            catch (Exception exception)
            {
                repository.Runs.Add(new ConnectorRun(connector.Name, start, DateTimeHelper.UtcNowInSeconds, exception));
                throw;
            }
        }
    }
}

namespace Lordetro.Em2s.Application.TimeSeries
{
    /// <summary>One compute that a dispatcher was asked for: the series and the span of sample times.</summary>
    public record ComputeRequest(string Dispatcher, string Kind, object TimeSeries, DateTime Start, DateTime End, DateTime? ForecastReferenceTime);

    public interface IComputeDispatcher : IDisposable
    {
        void AppendObservedAndForecastCompute<T>(IEnumerable<DataSample<T>> samples, DateTime forecastReferenceTime, TimeSeriesBase<T> timeSeries);

        void AppendObservedCompute<T>(DateTime start, DateTime end, TimeSeriesBase<T> timeSeries);
    }
}
