/*
 * Writes a debugged value into an .xlsx workbook with EPPlus and then opens that file in Excel
 * through Office Interop. ExportToExcel drives the flow: it fetches the value's object graph,
 * takes the members of the fetched root as rows, and replaces any worksheet of the same name. It
 * then writes either a header of member names plus one column per member, or, when the first item
 * has no members, a single "Value" column of primitive values. The filled range is wrapped in a
 * styled table whose first row is the header, the package is saved, and a visible Excel instance
 * opens the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.WatchTree.UI;
using Microsoft.CodeAnalysis;
using Microsoft.Office.Interop.Excel;
using OfficeOpenXml;
using OfficeOpenXml.Table;
using ProfilingServerShared;

namespace DebuggerShared.Commands.Export
{
    public class ExcelExporter
    {
        public void ExportToExcel(string path, IDataValue value, SemanticPosition semanticPosition)
        {
            var enumerableItemType = value.GetConcreteType().GetTypesOfItemsInIEnumerable();
            var type = value.GetConcreteType();
            if (type == null)
            {
                return;
            }
            // A collection is named by its display name and any other object by its type name;
            // this names the worksheet, so exporting the same value again replaces its old sheet.
            var listName = enumerableItemType != null ? value.DisplayName : type.Name;

            // Any extension on the given path is replaced, so the file written and later opened
            // always ends in .xlsx.
            var excelFilePath = Path.ChangeExtension(path, "xlsx");
            using (var package = new ExcelPackage(new FileInfo(excelFilePath)))
            {
            if (package.Workbook.Worksheets[listName] != null)
            {
                package.Workbook.Worksheets.Delete(listName);
            }
            var worksheet = package.Workbook.Worksheets.Add(listName);

            var valuesToWork = GetValuesToWrite(value, semanticPosition);
            int countOfRowsInExcel = valuesToWork.Count;
            // The column count comes from the first item only, and the members of later items are
            // written by position under its headers.
            var countOfWrittenFields = valuesToWork.FirstOrDefault()?.DataMembers.Count ?? 0;
            worksheet.InsertRow(1, countOfRowsInExcel + 1);
            worksheet.InsertColumn(1, countOfWrittenFields);
            if (countOfWrittenFields > 0)
            {
                CreateExcelHeader(valuesToWork.First().DataMembers, worksheet);
                WriteObjectsToExcel(valuesToWork, worksheet);
            }
            else
            {
                // Items without members, such as strings or numbers, fill one column under a
                // "Value" header, and the count is set to 1 so the table covers that column.
                countOfWrittenFields = 1;
                worksheet.Cells[1, 1].Value = "Value";
                int row = 2;
                foreach (var item in valuesToWork)
                {
                    worksheet.Cells[row, 1].Value = item.PrimitiveValue;
                    row++;
                }
            }

            // With 3 items of 2 members each, the table spans A1:B4, which is one header row plus
            // three data rows.
            SetFirstRowToBeHeader(worksheet, countOfRowsInExcel, countOfWrittenFields);
            
            package.Save();
            }

            // This runs after the using block has saved and released the package, so Excel opens
            // the finished file.
            var app = new Application();
            app.Visible = true;
            app.Workbooks.Open(excelFilePath);
        }

        private List<IDataValue> GetValuesToWrite(IDataValue value, SemanticPosition semanticPosition)
        {
            var fetcher = new FastObjectFetcher(semanticPosition);
            // Fetches to depth 3 from the value; the first expanded child is the root, and its
            // data members become the rows.
            fetcher.FetchObjectGraphViaSerialization(new[] { value }, 3, out var expandedChildren, null, false);
            return expandedChildren.First().DataMembers.ToList();
        }

        public static void SetFirstRowToBeHeader(ExcelWorksheet worksheet, int objectsCount, int membersCount)
        {
            var tbl = worksheet.Tables.Add(worksheet.Cells[1, 1, objectsCount + 1, membersCount], "");
            tbl.ShowHeader = true;
            tbl.TableStyle = TableStyles.Medium27;
        }

        private static void WriteObjectsToExcel(List<IDataValue> list, ExcelWorksheet worksheet)
        {
            int row = 2;
            foreach (var members in list.Select(element => element.DataMembers))
            {
                WriteSingleObjectValuesToExcel(members, worksheet, row);
                row++;
            }
        }

        private static void WriteSingleObjectValuesToExcel(IReadOnlyListBackPort<IDataValue> fields, ExcelWorksheet worksheet, int row)
        {
            int column = 1;
            foreach (var currentField in fields)
            {
                try
                {
                    // Strings, primitives and decimals are stored as their raw value so that Excel
                    // can type them, while any other member is given the data value object itself.
                    worksheet.Cells[row, column].Value = ((currentField.IsStringOrPrimitive() || currentField.IsDecimal())) ? currentField.PrimitiveValue : currentField;
                    var concreteType = currentField.GetConcreteType();
                    if (concreteType != null)
                    {
                        // A DateTime is re-parsed from its text with surrounding quotes removed
                        // and stored as a real date, so the column's date format from
                        // CreateExcelHeader applies; if parsing fails, the earlier value stays.
                        if (concreteType.SpecialType == SpecialType.System_DateTime
                            && DateTime.TryParse(currentField.ToString().Trim('"'), out var dateTime))
                            worksheet.Cells[row, column].Value = dateTime;
                    }
                }
                catch (Exception e)
                {
                    // A failing field is only logged, and the column still advances, so later
                    // fields keep their positions.
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to export field to Excel", e);
                }
                column++;
            }
        }

        private static void CreateExcelHeader(IEnumerable<IDataValue> fields, ExcelWorksheet worksheet)
        {
            int column = 1;
            worksheet.InsertRow(1, 2);
            var array = fields as IDataValue[] ?? fields.ToArray();
            worksheet.InsertColumn(1, array.Length);
            // Names are made distinct ignoring case before they are written, because each one
            // becomes a table column header.
            var propertyNameToExcelColumnNameMap = CreatePropertyNameToExcelColumnNameMapping(array.Select(v => v.DisplayName).ToList());
            foreach (var field in array)
            {
                worksheet.Cells[1, column].Value = propertyNameToExcelColumnNameMap[field.DisplayName];
                var concreteType = field.GetConcreteType();
                if (concreteType != null)
                {
                    // DateTime members give their whole column a date-time number format.
                    if (concreteType.SpecialType == SpecialType.System_DateTime)
                        worksheet.Column(column).Style.Numberformat.Format = "mm/dd/yyyy hh:mm:ss.00";
                }
                column++;
            }
        }

        private static Dictionary<string, string> CreatePropertyNameToExcelColumnNameMapping(List<string> propertiesNames)
        {
            // ToDictionary throws if two names are exactly equal, while names that differ only in
            // case pass and are renamed below.
            var propertyNameToExcelColumnNameMap = propertiesNames.ToDictionary(n => n);
            foreach (var propertyName in propertiesNames)
            {
                // For ["Id","ID"], checking "Id" finds the other values ["ID"], which match
                // ignoring case, so "Id" becomes "Id1"; checking "ID" then finds ["Id1"], so "ID"
                // stays.
                var existingColumnNames = propertyNameToExcelColumnNameMap.Where(kpv => kpv.Key != propertyName).Select(kvp => kvp.Value).ToList();
                if (existingColumnNames.Contains(propertyName, StringComparer.InvariantCultureIgnoreCase))
                {
                    var i = 1;
                    // The suffix grows until no other column has the name, so if Id1 is taken the
                    // result is Id2.
                    while (existingColumnNames.Contains(propertyName + i, StringComparer.InvariantCultureIgnoreCase))
                    {
                        i++;
                    }
                    propertyNameToExcelColumnNameMap[propertyName] = propertyName + i;
                }
            }

            return propertyNameToExcelColumnNameMap;
        }
    }
}
