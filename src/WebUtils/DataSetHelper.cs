using System;
using System.Data;
using System.Collections.Generic;

namespace WebUtils
{
    public partial class DataSetHelper
    {
		/// <summary>
		/// Defines mapping from destination fieldname to source fieldname.
		/// </summary>
        private partial struct FieldMap
        {
            /// <summary>
            /// Null means the source column lives on SourceTable itself; otherwise it names a
            /// parent relation on SourceTable.
            /// </summary>
            public string RelationName;
            public string SourceFieldName;
            public string DestFieldName;
            /// <summary>
            /// Zero means the destination name was used as given; a non-zero value is the suffix
            /// appended after a clash, so "ID" with 1 becomes "ID1".
            /// </summary>
            public byte NameConflict;
        }
        private DataSet _DataSet;
        /// <summary>
        /// Cached parse of lastFldlist; BuildSchema and FillData reparse only when the field list
        /// string changes.
        /// </summary>
        private List<FieldMap> fldMapList;
        private string lastFldlist;
        

        public DataSetHelper(DataSet DataSet) //constructor
        {
            _DataSet = DataSet;
        }
        /// <summary>
        /// Create a DataSetHelper without a dataset instance. 
        /// Methods will still create tables, but will only return it as a DataTable. 
        /// Do not try to access the DataSetproperty.
        /// </summary>
        private DataSetHelper() //default constructor not public
        {
            _DataSet = null;
        }
		/// <summary>
		/// Perform a join on two DataTables. Resulting information is placed in a new DataTable, which is included
		/// as part of the DataSet.
		/// </summary>
		/// <param name="TableName">Name of the output DataTable.</param>
		/// <param name="SourceTable">Table with Filter and Sort applied.</param>
		/// <param name="FieldList">Comma-Delimited list of field maps. Use SQL-style mapping: SOURCE.NAME [ DEST.NAME ]</param>
		/// <param name="RowFilter">Standard SQL Filter syntax, applied to the source table.</param>
		/// <param name="Sort">Standard SQL order-by syntax, applied to the source table before processing. Processing time is faster if the table is already sorted to match the output sorting.</param>
		/// <returns>Returns True if all field names were used unmodified (resolved no conflicts).</returns>
		public bool SelectJoinInto(string TableName, DataTable SourceTable, string FieldList, string RowFilter, string Sort, out DataTable dt)
        {
            // The schema is built before filling because FillData relies on the NameConflict
            // values that BuildSchema writes back into fldMapList.
            bool retValue = BuildSchema(TableName, SourceTable, FieldList, out dt);
            // Returns true only if no column was renamed and the filter and sort ran as given.
            if (FillData(dt, SourceTable, FieldList, RowFilter, Sort))
            {
                return retValue;
            }
            return false;
        }

        private bool BuildSchema(string TableName, DataTable SourceTable, string FieldList, out DataTable dt)
        {
            bool myReturn = true;
            dt = null;
            if (FieldList == null)
            {
                lastFldlist = null;
                throw new ArgumentException("Empty field list is invalid; can't build a DataTable from the void.");
            }
            //start a new table to host the query results:
            dt = new DataTable(TableName);

            //parse the field list (if it's new)
            if ((fldMapList == null) || lastFldlist != FieldList)
            {
                // Reuses the cached map when the same list is passed again, which also keeps
                // NameConflict values from a previous call.
                fldMapList = FieldMap.ParseList(FieldList, true);
                lastFldlist = FieldList;
            }

            //Create the fields, mapping names, setting expressions and attributes
            byte NameConflicts = 0; //how many times have we had to rename a field because of a name conflict
            for (int field = 0; field < fldMapList.Count; field++)
            {
                DataColumn col = null;
                //if the field has a relation, grab it from the parent table
                if (fldMapList[field].RelationName == null)
                    col = SourceTable.Columns[fldMapList[field].SourceFieldName];
                else
                    col = SourceTable.ParentRelations[fldMapList[field].RelationName].ParentTable.Columns[fldMapList[field].SourceFieldName];
                try
                {
                    // Copies the type only, so a computed source column gives a plain column that
                    // FillData fills; constraints, defaults and AllowDBNull of the source column
                    // are not carried over.
                    dt.Columns.Add(fldMapList[field].DestFieldName, col.DataType);
                }
                catch
                {
                    //Usually this error would be because they are adding a field that 
                    //has the same name as one already in the list, like 2 tables
                    //that both have "ID" in them.  So add a number on the end...
                    NameConflicts++;
                    myReturn = false;
                    // The counter is shared by all clashes in this table, so two clashing "ID"
                    // fields become "ID1" and "ID2". If the suffixed name also exists, this second
                    // Add throws out of the method.
                    dt.Columns.Add(fldMapList[field].DestFieldName + NameConflicts.ToString(), col.DataType);
                    FieldMap fm = fldMapList[field];
                    fm.NameConflict = NameConflicts;
                    // FieldMap is a struct, so the list element has to be copied, changed and
                    // stored back for the change to stick.
                    fldMapList[field] = fm;
                }
            }

			//if this DataSetHelper is attached to a DataSet, add the new table.
			if (_DataSet != null)
			{
				// Any existing table with the same name is replaced, so earlier results under that
				// name leave the set.
				if (_DataSet.Tables[TableName] == null)
				{
					_DataSet.Tables.Add(dt);
				}
				else
				{
					//I'm removing and adding the table back
					//so that the table can be used internally
					//while it's being built.  An alternative
					//to this would be to create another table
					//inside the function, then copy over to 
					//'dt', then add to the set.
					_DataSet.Tables.Remove(_DataSet.Tables[TableName]);
					_DataSet.Tables.Add(dt);
				}
			}
            return myReturn;
        }

        private bool FillData(DataTable dt, DataTable SourceTable, string FieldList, string RowFilter, string Sort)
        {
            if (FieldList == null)
            {
                lastFldlist = null;
                throw new ArgumentException("Eh?  Empty Field list?  You trying be funny, or something?");
            }

            //parse the field list (if it's new)
            if ((fldMapList == null) || lastFldlist != FieldList)
            {
                // Normally a no-op after BuildSchema; reparsing here would lose the conflict
                // suffixes and break column lookups below.
                fldMapList = FieldMap.ParseList(FieldList, true);
                lastFldlist = FieldList;
            }


			DataRow[] rows = null;
			bool myReturn = true;
			try
			{
				// A null or empty filter and sort return every row in the table's own order.
				rows = SourceTable.Select(RowFilter, Sort);
			}
			catch (IndexOutOfRangeException)
			{
				//the column name is unknown.  path inside.
				rows = SourceTable.Select();
				// An unknown column makes the result unfiltered and unsorted, and the false return
				// is the only signal of this.
				myReturn = false;
			}
			catch (System.Data.EvaluateException)
			{
				//badly formed Filter condition, run unfiltered.
				rows = SourceTable.Select();
				myReturn = false;
			}
			// Rows are added in the order Select returned them, so output order follows Sort when
			// it succeeded.
			foreach(DataRow sourceRow in rows)
            {
                //Take the "long way" to do the deed:
                DataRow newRow = dt.NewRow();
                //loop through the field mapping array, and put 
                //the data from the source row array into the 
                //destination row array:
				foreach(FieldMap fm in fldMapList)
                {
                    if (fm.RelationName == null)
                    {
                        if (fm.NameConflict == 0)
                            newRow[fm.DestFieldName] = sourceRow[fm.SourceFieldName];
                        else
                            newRow[fm.DestFieldName + fm.NameConflict.ToString()] = sourceRow[fm.SourceFieldName];
                    }
                    else
                    {
                        if (fm.NameConflict == 0)
                        {
                            // GetParentRow returns null when the row has no parent, and the next
                            // line would then throw; every source row needs a parent for each
                            // relation field.
                            DataRow parent = sourceRow.GetParentRow(fm.RelationName);
                            newRow[fm.DestFieldName] = parent[fm.SourceFieldName];
                        }
                        else
                        {
                            DataRow parent = sourceRow.GetParentRow(fm.RelationName);
                            newRow[fm.DestFieldName + fm.NameConflict.ToString()] = parent[fm.SourceFieldName];
                        }
                    }
                }
                //dump the row into the destination table.
                dt.Rows.Add(newRow);
            }
			return myReturn;
		}
    }
}
