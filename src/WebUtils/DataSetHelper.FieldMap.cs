/*
 * Turns a field list such as "Orders.Total Amount, Name" into FieldMap entries. An optional
 * relation name is split off before the first dot, and an optional destination name is taken after
 * whitespace.
 */
using System;
using System.Collections.Generic;

namespace WebUtils
{
    public partial class DataSetHelper
    {
        private partial struct FieldMap
        {
            /// <summary>
            /// Parses a comma-delimited field list, each field "[RELATION.]SOURCE [DEST]"; DEST
            /// defaults to SOURCE.
            /// </summary>
            public static List<FieldMap> ParseList(string FieldList, bool AllowRelation)
            {
                List<FieldMap> list = new List<FieldMap>();
                foreach (string field in FieldList.Split(','))
                {
                    // Splitting on a null separator array splits on any whitespace and drops empty
                    // parts, so "Total   Amount" gives two names. An empty or blank entry, such as
                    // one after a trailing comma, gives no names, and names[0] then throws.
                    string[] names = field.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    FieldMap fm = new FieldMap();
                    string source = names[0];
                    // Only the first dot splits: "Rel.A.B" gives relation "Rel" and source "A.B".
                    int dot = source.IndexOf('.');
                    if (dot >= 0)
                    {
                        if (!AllowRelation)
                            throw new ArgumentException("Relation specifiers not allowed in field list: " + field);
                        fm.RelationName = source.Substring(0, dot);
                        source = source.Substring(dot + 1);
                    }
                    fm.SourceFieldName = source;
                    // Names after the second are ignored. "Name" alone maps Name to Name.
                    fm.DestFieldName = names.Length > 1 ? names[1] : source;
                    list.Add(fm);
                }
                return list;
            }
        }
    }
}
