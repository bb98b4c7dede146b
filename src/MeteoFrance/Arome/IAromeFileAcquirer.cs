/*
 * Contract acquiring a named file through a dispatcher factory, returning an optional time.
 */
using FendaVia.Influx.Execution;
using System;

namespace FendaVia.Influx.Radcast.MeteoFrance.Arome;
public interface IAromeFileAcquirer
{
    DateTime? Acquire(string fileName, AromeSource source, IComputeDispatcherFactory dispatcherFactory);
}
