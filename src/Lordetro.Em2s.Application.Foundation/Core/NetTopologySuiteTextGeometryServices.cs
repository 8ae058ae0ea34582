/*
 * Supplies text geometry readers and writers backed by NetTopologySuite's WKT reader and writer,
 * and each call wraps a newly created instance.
 */
using NetTopologySuite.IO;
using FendaVia.Em2s.Geography;

namespace Lordetro.Em2s.Application.Foundation.Core
{
    /// <summary>
    /// Em2s text geometry services based on NetTopologySuite.
    /// </summary>
    internal sealed class NetTopologySuiteTextGeometryServices : ITextGeometryServices
    {
        /// <inheritdoc/>
        public ITextGeometryReader CreateReader()
        {
            // A new WKTReader per call means readers never share parser state.
            return new TextGeometryReader(new WKTReader());
        }

        /// <inheritdoc/>
        public ITextGeometryWriter CreateWriter()
        {
            return new TextGeometryWriter(new WKTWriter());
        }
    }
}
