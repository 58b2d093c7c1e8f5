/*
 * Builds one summary table per block definition in the AutoCAD drawing and saves each table as an
 * Excel workbook. AddTables2Drawing first erases earlier tables with the same titles among the
 * given objects. It then calls AddTable2Drawing once per definition, each in its own transaction.
 * Each new table's id is appended to the object list, so the next table is placed below it.
 * AddTable2Drawing groups matching block references into rows, adds a total row, sizes the columns
 * and writes the table into the current space. It then exports that table through TableToExcel.
 */
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Models;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ClosedXML.Excel;
using NumberHelper;
using Models.MyObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DatabaseServicesCore = Autodesk.AutoCAD.DatabaseServices;

namespace AcadBlockExtractor.Helpers.Drawing
{
    /// <summary>
    /// Helper instances hold no per-call state; all positioning comes from the object ids passed to
    /// each call.
    /// </summary>
    internal class TablesHelper
    {
        /// <summary>
        /// Supplies the tag name and the dynamic property values read for each block reference.
        /// </summary>
        readonly BlockHelper blockHelper = new BlockHelper();
        readonly NumHelp numHelp = new NumHelp();
        /// <summary>
        /// Returns an empty result when there are no objects. Exceptions thrown here go into
        /// ErrorMessages, but AddTable2Drawing reports its own failures to the status hub instead
        /// and just yields null.
        /// </summary>
        internal ProcessingResult AddTables2Drawing(CustomBlockInfo[] customBlockInfos,
            ObjectId[] objectIds, Database db, string title, string fileoutpath)
        {
            var result = new ProcessingResult();
            try
            {
                if (objectIds == null)
                {
                    return result;
                }
                if (objectIds.Length == 0)
                {
                    return result;
                }
                // Titles match the text AddTable2Drawing puts in cell [0,0], so a rerun replaces
                // rather than duplicates each table.
                string[] titles = customBlockInfos.Select(s => $"{title} ({s.BlockAlias})").Distinct().ToArray();
                // Erased tables stay in objectIds; GetTables skips erased ids, so they no longer
                // affect placement.
                DeleteTables(titles, objectIds);
                foreach (var customBlockInfo in customBlockInfos)
                {
                    Active.UsingTransaction(tr =>
                    {
                        // AddTable2Drawing needs the array as it stands after earlier iterations,
                        // because the tables added so far decide where this one goes.
                        var resId = AddTable2Drawing(tr, db, objectIds, customBlockInfo, title, fileoutpath);
                        if (resId != null)
                        {
                            var lc = new List<ObjectId>();
                            lc.AddRange(objectIds);
                            lc.Add(resId.Value);
                            objectIds = lc.ToArray();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                result.ErrorMessages.Add("Error: " + e.Message);
            }
            return result;
        }
        /// <summary>
        /// Returns the new table's ObjectId, or null when no reference matches the block name or
        /// any step throws.
        /// </summary>
        internal ObjectId? AddTable2Drawing(Transaction tr, Database db,
            ObjectId[] objectIds, CustomBlockInfo customBlockInfo, string title, string fileoutpath)
        {
            string fun = "";
            try { fun = MethodBase.GetCurrentMethod().Name; } catch (Exception) { }
            try
            {
                // Only references of this definition become rows; the unfiltered list below is
                // used for placement.
                var ctbrList = BlockHelper.GetBlockReferencesFromObjId(db, tr, objectIds, true, false,
                    customBlockInfo.BlockName);
                if (ctbrList == null) return null;
                if (ctbrList.Count == 0) return null;
                var listAllRefs = BlockHelper.GetBlockReferencesFromObjId(db, tr, objectIds, true, false, string.Empty);
                if (listAllRefs == null) return null;
                // An empty reference list makes Max throw; the catch below then reports it and
                // returns null.
                double x = listAllRefs.Max(m => m.Position.X);
                double y = listAllRefs.Max(m => m.Position.Y);
                double offsetX = 20;
                // Without earlier tables, the table sits 20 units right of the right-most
                // reference, level with the highest one.
                Point3d tablePos = new Point3d(x + offsetX, y, 0);
                var existingTables = GetTables(objectIds, tr, OpenMode.ForRead);
                if (existingTables != null)
                {
                    if (existingTables.Any())
                    {
                        // Stacks below the lowest existing table: with tables at Y=100 (height 30)
                        // and Y=50 (height 10), miny is min(70, 40) = 40 and the new table goes at
                        // Y=20.
                        double miny = existingTables.Min(m => m.Position.Y - m.Height);
                        x = existingTables.Max(m => m.Position.X);
                        tablePos = new Point3d(x, miny - offsetX, 0);
                    }
                }
                double rowHeight = 3;
                double colWidth = 5;
                // 0.75 is the text height for every cell, headers and data alike.
                double titleRowTxtHeight = rowHeight * 0.25;
                Table table = new Table();
                table.TableStyle = db.Tablestyle;
                table.SetRowHeight(rowHeight);
                table.SetColumnWidth(colWidth);
                table.Position = tablePos;
                var tcell = table.Cells[0, 0];
                var txt = $"{title} ({customBlockInfo.BlockAlias})";
                tcell.Value = txt;
                tcell.Alignment = CellAlignment.MiddleCenter;
                tcell.TextHeight = titleRowTxtHeight;
                var tableItems = new List<TableItem>();
                // Builds one item per reference, with property values in PropNamesArray order; the
                // columns filled later rely on that order.
                foreach (var ctbr in ctbrList)
                {
                    var tagName = blockHelper.GetDbBlockPartId(customBlockInfo, ctbr, tr);
                    var tableItem = new TableItem { TagName = tagName };
                    if (customBlockInfo.PropNamesArray.Any())
                    {
                        foreach (var pn in customBlockInfo.PropNamesArray)
                        {
                            var bpv = blockHelper.GetDynamicBlockPropVal(ctbr, pn);
                            // A property the block lacks comes back unnamed; naming it keeps it in
                            // its own column when the rows are merged below.
                            bpv.PropName = pn;
                            tableItem.PropAtts.Add(bpv);
                        }
                    }
                    tableItems.Add(tableItem);
                }
                if (tableItems.Count <= 0) return null;
                // Merges references with the same tag and property key into one row whose Qty
                // counts them. For example, three references tagged "A" with equal properties give
                // one row with Qty 3. Each property keeps its first value and its first-seen
                // position, and rows are sorted by tag.
                tableItems = tableItems.GroupBy(g => new { t = g.TagName, a = g.PropAttsKey }).Select(s => new TableItem
                {
                    TagName = s.Key.t,
                    PropAtts = s.SelectMany(sm => sm.PropAtts).GroupBy(g => new { g.PropName }).
                        Select(a => new BlockPropVal
                        {
                            PropName = a.Key.PropName,
                            PropObj = a.First().PropObj
                        }).ToList(),
                    Qty = s.Count()
                }).OrderBy(o => o.TagName).ToList();
                // Column 1 holds the count; property columns start at index 2.
                table.InsertColumns(1, colWidth, 1);
                // Row 1 is the header row, below the title in row 0.
                table.InsertRows(1, titleRowTxtHeight, 1);
                var cell = table.Cells[1, 0];
                cell.Value = "Id";
                cell.Alignment = CellAlignment.MiddleCenter;
                cell.TextHeight = titleRowTxtHeight;
                cell = table.Cells[1, 1];
                cell.Value = "Count";
                cell.Alignment = CellAlignment.MiddleCenter;
                cell.TextHeight = titleRowTxtHeight;
                if (customBlockInfo.PropNamesArray.Any())
                {
                    for (int i = 0; i < customBlockInfo.PropNamesArray.Length; i++)
                    {
                        var idx = i + 2;
                        table.InsertColumns(idx, colWidth, 1);
                        cell = table.Cells[1, idx];
                        cell.Value = customBlockInfo.PropNamesArray[i];
                        cell.Alignment = CellAlignment.MiddleCenter;
                        cell.TextHeight = titleRowTxtHeight;
                    }
                }
                foreach (var item in tableItems)
                {
                    // Each data row is appended after the last one, so its index is always
                    // Rows.Count - 1.
                    table.InsertRows(table.Rows.Count, rowHeight, 1);
                    int ridx = table.Rows.Count - 1;
                    cell = table.Cells[ridx, 0];
                    cell.Value = item.TagName;
                    cell.Alignment = CellAlignment.MiddleCenter;
                    cell.TextHeight = titleRowTxtHeight;
                    cell = table.Cells[ridx, 1];
                    cell.Value = item.Qty;
                    cell.Alignment = CellAlignment.MiddleCenter;
                    cell.TextHeight = titleRowTxtHeight;
                    // The i-th property lands in column i + 2, matching the header written for
                    // PropNamesArray[i].
                    for (int i = 0; i < item.PropAtts.Count; i++)
                    {
                        var fValue = item.PropAtts[i].FriendlyValue;
                        var idx = i + 2;
                        cell = table.Cells[ridx, idx];
                        cell.Value = fValue;
                        cell.Alignment = CellAlignment.MiddleCenter;
                        cell.TextHeight = titleRowTxtHeight;
                    }
                }
                // The total row appears only when properties are listed; its count cell is the sum
                // of all Qty values.
                if (customBlockInfo.PropNamesArray.Any())
                {
                    table.InsertRows(table.Rows.Count, rowHeight, 1);
                    int ridx = table.Rows.Count - 1;
                    cell = table.Cells[ridx, 0];
                    cell.Alignment = CellAlignment.MiddleLeft;
                    cell.TextHeight = titleRowTxtHeight;
                    cell.Value = "TOTAL-->";
                    cell = table.Cells[ridx, 1];
                    cell.Alignment = CellAlignment.MiddleCenter;
                    cell.TextHeight = titleRowTxtHeight;
                    int totalCount = tableItems.Sum(s => s.Qty);
                    cell.Value = totalCount;
                    for (int i = 0; i < customBlockInfo.PropNamesArray.Length; i++)
                    {
                        var idx = i + 2;
                        var propName = customBlockInfo.PropNamesArray[i];
                        // Only properties in PropsToTotalArray get a total; the rest of the row
                        // stays blank.
                        if (!customBlockInfo.PropsToTotalArray.Contains(propName)) continue;
                        bool alldigits = true;
                        double sum = 0;
                        foreach (var item in tableItems)
                        {
                            var prop = item.PropAtts.FirstOrDefault(f => f.PropName == customBlockInfo.PropNamesArray[i]);
                            if (prop == null)
                            {
                                alldigits = false;
                                // One missing or non-numeric value anywhere leaves this column's
                                // total blank.
                                break;
                            }
                            if (!prop.IsNumeric)
                            {
                                alldigits = false;
                                break;
                            }
                            // Each value is divided by 12, rounded up and multiplied by the row's
                            // Qty. For example, 30 gives 30/12 = 2.5, which rounds up to 3, and
                            // with Qty 4 adds 12.
                            double v = prop.NumericValue;
                            v = v / 12;
                            v = Math.Ceiling(v);
                            v = v * item.Qty;
                            sum = sum + v;
                        }
                        if (!alldigits) continue;
                        cell = table.Cells[ridx, idx];
                        cell.Alignment = CellAlignment.MiddleCenter;
                        cell.TextHeight = titleRowTxtHeight;
                        cell.Value = sum.ToString() + " Lf.";
                    }
                }
                // Sizing must run after all cells are filled, because it measures their text.
                AutoSizeTable(table, db, tr);
                var curSpaceRecord = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                curSpaceRecord.AppendEntity(table);
                // The table must be added to the transaction so it commits with the drawing; its
                // ObjectId is then valid to return.
                tr.AddNewlyCreatedDBObject(table, true);
                curSpaceRecord.Dispose();
                // The title text doubles as the workbook file name.
                TableToExcel(table, txt, fileoutpath);
                return table.ObjectId;
            }
            catch (Exception e)
            {
                string eMsg = "Acad Tools: " + fun;
                string msgerr = eMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(msgerr, true);
            }
            return null;
        }
        /// <summary>
        /// Erases tables whose title cell, compared case-insensitively, equals one of the given
        /// titles. Null titles or an empty object list do nothing.
        /// </summary>
        private void DeleteTables(string[] titles, ObjectId[] objectIds)
        {
            string fun = "";
            try { fun = MethodBase.GetCurrentMethod().Name; } catch (Exception) { }
            try
            {
                if (titles == null)
                {
                    return;
                }
                Active.UsingTransaction(tr =>
                {
                    // Tables are opened for write so that Erase can be called on them within this
                    // transaction.
                    var existingTables = GetTables(objectIds, tr, OpenMode.ForWrite);
                    if (existingTables == null) return;
                    if (!existingTables.Any()) return;
                    for (int i = existingTables.Length - 1; i >= 0; i--)
                    {
                        var table = existingTables[i];
                        // Only the top-left cell is compared, since that is where AddTable2Drawing
                        // writes the title.
                        var cell = table.Cells[0, 0];
                        if (cell.Value != null)
                        {
                            string ttl = cell.Value.ToString();
                            if (!string.IsNullOrEmpty(ttl))
                            {
                                ttl = ttl.ToLower();
                                bool same = titles.Where(w => !string.IsNullOrEmpty(w)).Any(a =>
                                    !string.IsNullOrEmpty(a) && a.ToLower() == ttl);
                                if (same)
                                {
                                    table.Erase(true);
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                string eMsg = "Acad Tools: " + fun;
                string msgerr = eMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(msgerr, true);
            }
        }
        /// <summary>
        /// Widens each column to its widest measured text; it never narrows a column.
        /// </summary>
        private void AutoSizeTable(Table table, Database db, Transaction tr)
        {
            string fun = "";
            try { fun = MethodBase.GetCurrentMethod().Name; } catch (Exception) { }
            try
            {
                if (table == null)
                {
                    return;
                }
                for (int iCol = 0; iCol < table.Columns.Count; iCol++)
                {
                    double maxWidth = 0;
                    var tableColumn = table.Columns[iCol];
                    // Starts at row 1, so the title text in row 0 never sets a column's width.
                    for (int iRow = 1; iRow < table.Rows.Count; iRow++)
                    {
                        var cellRange = table.Cells[iRow, iCol];
                        if (cellRange == null) continue;
                        if (cellRange.Value != null)
                        {
                            string w = cellRange.Value.ToString();
                            if (!string.IsNullOrEmpty(w))
                            {
                                // Falls back to 0.75 when a cell has no text height, which equals
                                // the height AddTable2Drawing assigns.
                                double txtHeight = cellRange.TextHeight != null ? cellRange.TextHeight.Value : 0.75;
                                var calcMaxWidth = LabelsHelper.GetTextWidth(w, db, cellRange.TextStyleId, txtHeight, tr);
                                if (calcMaxWidth > maxWidth) maxWidth = calcMaxWidth;
                            }
                        }
                    }
                    if (maxWidth > tableColumn.Width) tableColumn.Width = maxWidth;
                }
            }
            catch (Exception e)
            {
                string eMsg = "Acad Tools: " + fun;
                string msgerr = eMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(msgerr, true);
            }
        }
        /// <summary>
        /// Returns the objects whose runtime type is exactly Table, opened in the given mode. On
        /// any exception it reports to the status hub and returns an empty array.
        /// </summary>
        private Table[] GetTables(ObjectId[] objectIds, Transaction tr, OpenMode openMode)
        {
            string fun = "";
            try { fun = MethodBase.GetCurrentMethod().Name; } catch (Exception) { }
            try
            {
                List<Table> tables = new List<Table>();
                foreach (var objectId in objectIds)
                {
                    // Null, invalid or erased ids are skipped before GetObject, so ids erased by
                    // DeleteTables are ignored here.
                    if (objectId.IsNull) continue;
                    if (!objectId.IsValid) continue;
                    if (objectId.IsErased) continue;
                    var dBObject = tr.GetObject(objectId, openMode);
                    if (dBObject == null) continue;
                    var dBObjectType = dBObject.GetType();
                    // Exact type comparison, so a type derived from Table would not be collected.
                    if (dBObjectType != typeof(Table)) continue;
                    var tObject = (Table)dBObject;
                    tables.Add(tObject);
                }
                return tables.ToArray();
            }
            catch (Exception e)
            {
                string eMsg = "Acad Tools: " + fun;
                string msgerr = eMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(msgerr, true);
            }
            return Array.Empty<Table>();
        }
        /// <summary>
        /// Writes every cell's display text to a single sheet named "AcadTable" at
        /// outpath\title.xlsx. Any failure, such as a bad path, is reported to the status hub.
        /// </summary>
        internal void TableToExcel(Table table, string title, string outpath)
        {
            try
            {
                string path = outpath;
                // A backslash is always inserted, so outpath should not already end with one.
                path = path + @"\" + title + @".xlsx";
                int rowCount = table.Rows.Count;
                int colCount = table.Columns.Count;
                using var wb = new XLWorkbook();
                var wSheet = wb.Worksheets.Add("AcadTable");
                for (int iRow = 0; iRow < rowCount; iRow++)
                {
                    for (int iCol = 0; iCol < colCount; iCol++)
                    {
                        var cellRange = table.Cells[iRow, iCol];
                        var value = cellRange.TextString;
                        // Excel cells are 1-based while table cells are 0-based, hence the +1 on
                        // both indexes.
                        wSheet.Cell(iRow + 1, iCol + 1).Value = value;
                    }
                }
                // Column widths are fitted after all values are written so every row is measured.
                wSheet.Columns().AdjustToContents();
                wb.SaveAs(path);
            }
            catch (Exception e)
            {
                string msgerr = "Acad Tools: " + MethodBase.GetCurrentMethod().Name + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(msgerr, true);
            }
        }
    }
}
