/*
 * Holds a point's X, Y and optional Z (0 by default), plus an internal sequence number and point
 * id.
 */
namespace AcadBlockExtractor.Models.MyObjects
{
    public class PlotPoint_Cm
    {
        internal int seq { get; set; }
        public PlotPoint_Cm(double x, double y, double z = 0)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
        internal double X { get; set; }
        internal double Y { get; set; }
        internal double Z { get; set; }
        internal string PointId { get; set; }
    }
}
