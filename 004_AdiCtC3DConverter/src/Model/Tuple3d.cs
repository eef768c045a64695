using System;

namespace AdiCtC3DConverter.Model
{
    /// <summary>
    /// X, Y and Z of a connection point's location or direction; the indexer reaches them by 0, 1 and 2.
    /// </summary>
    [Serializable]
    public abstract class Tuple3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double this[int index]
        {
            get { return index == 0 ? X : index == 1 ? Y : Z; }
            set { if (index == 0) X = value; else if (index == 1) Y = value; else Z = value; }
        }
    }
}
