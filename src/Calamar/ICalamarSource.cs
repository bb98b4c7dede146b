/*
 * Contract for a source that acquires data within an execution context.
 */
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Radcast.Calamar;
internal interface ICalamarSource
{
    void ProcessCalamarDataElementAcquisition(IInfluxTaskExecutionContext context);
}
