// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Geography namespace (not available as a package); WKT work is handed to NetTopologySuite.
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace FendaVia.Em2s.Geography;

public interface ITextGeometryReader { Geometry Read(string text); }
public interface ITextGeometryWriter { string Write(Geometry geometry); }
public interface ITextGeometryServices
{
    ITextGeometryReader CreateReader();
    ITextGeometryWriter CreateWriter();
}

public class TextGeometryReader(WKTReader reader) : ITextGeometryReader
{
    public Geometry Read(string text) => reader.Read(text);
}

public class TextGeometryWriter(WKTWriter writer) : ITextGeometryWriter
{
    public string Write(Geometry geometry) => writer.Write(geometry);
}

public static class TextGeometryServiceProvider { public static ITextGeometryServices Instance { get; set; } }

public class SpatialFieldBinarySerializer
{
    SpatialFieldBinarySerializer() { }
    public static SpatialFieldBinarySerializer Instance { get; } = new();
}
