/*
 * Holds the data contract namespace that the serialized classes share, and builds trace sources
 * from this class's namespace string.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;

namespace FendaVia.Influx.Radcast
{
    [ExcludeFromCodeCoverage]
    internal static class Consts
    {
        public const string DataContractNamespace = "http://schemas.fendavia.com/influx/radcast/1.0.0";

        public static TraceSource Create()
        {
            return typeof(Consts).Namespace.Create();
        }
    }
}
