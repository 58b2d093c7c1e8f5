/*
 * Plain mutable 2D coordinate holding X and Y, used as the endpoints of PolygonSide.
 */
namespace GeometryHelper.Models
{
    public class PlotPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public PlotPoint(){}

        public PlotPoint(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
