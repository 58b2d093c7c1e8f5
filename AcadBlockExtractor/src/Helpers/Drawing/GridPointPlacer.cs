using System;
using System.Collections.Generic;
using System.Linq;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.MyObjects;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using GeometryHelper;
using GeometryHelper.Models;

namespace AcadBlockExtractor.Helpers.Drawing
{
    /// <summary>
    /// Lays a grid of numbered points inside the boundary drawn on a layer, with a marker and an
    /// id label for each point.
    /// </summary>
    internal class GridPointPlacer
    {
        private static readonly GeometryHelp geometryHelp = new GeometryHelp();

        /// <summary>
        /// The boundary is the closed chain of lines on the boundary layer; polylines there are
        /// exploded into lines first. Grid points lie gridspac apart from the boundary's lower left
        /// corner, along the axes when perfectHorizontalLines, otherwise along its longest side.
        /// Only points inside it (or on it, with includeBoundary) are kept, numbered prefix +
        /// startNumber, prefix + startNumber + 1, ... row by row from the top, left to right. Each
        /// gets a marker on the point layer (a dash in dashPointMode, otherwise a circle) and its id
        /// on the label layer, which is created when missing. Content is the List of PlotPoint_Cm,
        /// empty when an error message says why.
        /// </summary>
        internal static ProcessingResult PlotGridPointsInsideBoundaryLayer(string boundaryLayerName, string pointLayerName, double gridspac,
            bool perfectHorizontalLines, bool includeBoundary, string pointIdPrefix, int startNumber, string labelLayerName,
            double labelTextHeight, double? labelOffset, bool dashPointMode)
        {
            var points = new List<PlotPoint_Cm>();
            var result = new ProcessingResult { Content = points };
            try
            {
                if (!(gridspac > 0))
                {
                    result.ErrorMessages.Add("The grid spacing must be greater than zero.");
                    return result;
                }

                var polylines = LayerHelper.GetLayerEntities(boundaryLayerName, typeof(Polyline));
                if (polylines == null)
                {
                    result.ErrorMessages.Add("Boundary layer " + boundaryLayerName + " does not exist.");
                    return result;
                }
                if (polylines.Count > 0)
                {
                    var exploded = LayerHelper.ExplodeObjectsByLayerName(boundaryLayerName, typeof(Polyline));
                    if (!exploded.Success)
                    {
                        result.ErrorMessages.AddRange(exploded.ErrorMessages);
                        return result;
                    }
                }

                var polygon = ChainLines(LayerHelper.GetLayerEntities(boundaryLayerName, typeof(Line)));
                if (polygon.Count < 3)
                {
                    result.ErrorMessages.Add("No closed boundary of lines found in layer " + boundaryLayerName + ".");
                    return result;
                }

                // The grid is laid on the boundary turned flat, and the kept points are turned back.
                double angle = perfectHorizontalLines ? 0 : geometryHelp.Slope2Degrees(geometryHelp.GetPolygonSlope(polygon));
                var origin = new PlotPoint(0, 0);
                var flat = geometryHelp.RotatePolygon(polygon.Select(s => new PlotPoint(s.X, s.Y)).ToList(), -angle, origin);
                double minX = flat.Min(m => m.X), maxX = flat.Max(m => m.X), minY = flat.Min(m => m.Y), maxY = flat.Max(m => m.Y);
                int columns = (int)Math.Floor((maxX - minX) / gridspac + 1e-9);
                int rows = (int)Math.Floor((maxY - minY) / gridspac + 1e-9);

                for (int row = rows; row >= 0; row--)
                {
                    for (int col = 0; col <= columns; col++)
                    {
                        var p = new PlotPoint(minX + col * gridspac, minY + row * gridspac);
                        if (!GeometryHelp.IsPointInPolygon(flat, p, includeBoundary))
                        {
                            continue;
                        }
                        var turned = geometryHelp.RotatePoint(p, origin, angle);
                        points.Add(new PlotPoint_Cm(turned.X, turned.Y, 0) { seq = points.Count + 1, PointId = pointIdPrefix + (startNumber + points.Count) });
                    }
                }

                DrawPoints(points, pointLayerName, labelLayerName, labelTextHeight, labelOffset ?? labelTextHeight / 2, dashPointMode, result);

                ActivityHub.Instance.UpdateStatus(points.Count + " grid points placed inside " + boundaryLayerName + ".");
            }
            catch (Exception ex)
            {
                result.ErrorMessages.Add("Error placing grid points: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Follows the lines end to end from the first one. Returns the corners in order, or an
        /// empty list when the chain does not close.
        /// </summary>
        private static List<PlotPoint> ChainLines(List<EntityInfo> lines)
        {
            var polygon = new List<PlotPoint>();
            if (lines == null || lines.Count == 0)
            {
                return polygon;
            }
            var rest = lines.Skip(1).ToList();
            polygon.Add(new PlotPoint(lines[0].StartPoint.X, lines[0].StartPoint.Y));
            var end = new PlotPoint(lines[0].EndPoint.X, lines[0].EndPoint.Y);
            while (geometryHelp.GetDistance(end, polygon[0]) > 1e-6)
            {
                var next = rest.FirstOrDefault(f => Near(f.StartPoint, end) || Near(f.EndPoint, end));
                if (next == null)
                {
                    return new List<PlotPoint>();
                }
                rest.Remove(next);
                polygon.Add(end);
                var far = Near(next.StartPoint, end) ? next.EndPoint : next.StartPoint;
                end = new PlotPoint(far.X, far.Y);
            }
            return polygon;
        }

        private static bool Near(Point2d point, PlotPoint other)
        {
            return geometryHelp.GetDistance(new PlotPoint(point.X, point.Y), other) <= 1e-6;
        }

        /// <summary>
        /// Markers are half the label height across; labels sit offset up and right of their points.
        /// </summary>
        private static void DrawPoints(List<PlotPoint_Cm> points, string pointLayerName, string labelLayerName, double textHeight,
            double offset, bool dashPointMode, ProcessingResult result)
        {
            ObjectId? pointLayerId = LayerHelper.GetLayerIdByName(pointLayerName);
            var labelLayer = LayerHelper.CreateNewLayer(labelLayerName, "White");
            if (pointLayerId == null || labelLayer == null)
            {
                result.ErrorMessages.Add("Error getting the point and label layers.");
                return;
            }

            double size = textHeight / 4;
            foreach (var point in points)
            {
                var at = new Point2d(point.X, point.Y);
                if (dashPointMode)
                {
                    DrawHelper.DrawLine(new Point2d(at.X - size, at.Y), new Point2d(at.X + size, at.Y), new LineInfo { LayerId = pointLayerId.Value });
                }
                else
                {
                    DrawHelper.DrawCircle(at, size, pointLayerId.Value);
                }
            }

            Active.UsingTransaction(tr =>
            {
                BlockTable acBlkTbl = (BlockTable)tr.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                BlockTableRecord acBlkTblRec = (BlockTableRecord)tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                foreach (var point in points)
                {
                    var label = new DBText
                    {
                        TextString = point.PointId,
                        Height = textHeight,
                        Position = new Point3d(point.X + offset, point.Y + offset, 0),
                    };
                    acBlkTblRec.AppendEntity(label);
                    label.SetLayerId(labelLayer.LayerId, true);
                    tr.AddNewlyCreatedDBObject(label, true);
                }
            });
        }
    }
}
