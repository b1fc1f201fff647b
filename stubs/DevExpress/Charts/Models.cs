// Stand-in for the DevExpress.Xpf.Charts point models (marker, bar and pie models): compile-only
// marker types that callers create and compare by type.
namespace DevExpress.Xpf.Charts
{
    public abstract class Marker2DModel { }

    public class CircleMarker2DModel : Marker2DModel { }

    public class SquareMarker2DModel : Marker2DModel { }

    public class DiamondMarker2DModel : Marker2DModel { }

    public class TriangleMarker2DModel : Marker2DModel { }

    public class InvertedTriangleMarker2DModel : Marker2DModel { }

    public class StarMarker2DModel : Marker2DModel { }

    public class CrossMarker2DModel : Marker2DModel { }

    public class PlusMarker2DModel : Marker2DModel { }

    public class RingMarker2DModel : Marker2DModel { }

    public class PentagonMarker2DModel : Marker2DModel { }

    public class PolygonMarker2DModel : Marker2DModel { }

    public abstract class Bar2DModel { }

    public class BorderlessGradientBar2DModel : Bar2DModel { }

    public abstract class Pie2DModel { }

    public class SimplePie2DModel : Pie2DModel { }
}
