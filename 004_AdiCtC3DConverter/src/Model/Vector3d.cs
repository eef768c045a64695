using System;

namespace AdiCtC3DConverter.Model
{
    /// <summary>A direction of a connection point.</summary>
    [Serializable]
    public class Vector3d : Tuple3d
    {
    }
}
