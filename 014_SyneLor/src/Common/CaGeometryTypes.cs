using System;

namespace SyneLor.Common
{
    /// <summary>
    /// Serializable copies of the connector's point, direction and orientation, which the live
    /// host geometry cannot be written as.
    /// </summary>
    [Serializable]
    public class Point3d
    {
        public Point3d() { }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    [Serializable]
    public class Vector3d
    {
        public Vector3d() { }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>Row-major 4x4 transformation, identity when new.</summary>
    [Serializable]
    public class CaMatrix
    {
        public double[] Cells { get; set; } = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
    }

    public enum ConnectorType
    {
        ConnectorTypeUnknown,
        PipeConnector,
        ReferencePoint,
        AssemblyConnector
    }

    public enum CaConnectorGraphicsType
    {
        ConnectorGraphicsTypePoint,
        ConnectorGraphicsTypeUCS,
        ConnectorGraphicsTypeConical,
        ConnectorGraphicsTypeCircular
    }
}
