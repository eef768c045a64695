using System;

namespace AdiCtC3DConverter.Model
{
    /// <summary>A location of a connection point.</summary>
    [Serializable]
    public class Point3d : Tuple3d
    {
    }
}
