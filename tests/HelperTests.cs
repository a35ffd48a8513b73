/*
 * Tests the WebUtils helpers from outside: edit distance, enum descriptions, MEF exports, the
 * renaming of data sets and the relation join of DataSetHelper. Tables gives each named table one
 * int column. Orders links two customers to three orders through the CustOrders relation, which
 * the join tests read across. Each test builds its own data set.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Linq;
using WebUtils;
using Xunit;

public class HelperTests
{
    [Fact]
    public void Levensthein_CountsEdits()
    {
        // kitten to sitting takes three edits: k to s, e to i and an added g.
        Assert.Equal(3, Levensthein.LD("kitten", "sitting"));
        // From an empty string, each of the four letters is one insertion.
        Assert.Equal(4, Levensthein.LD("", "four"));
        Assert.Equal(0, Levensthein.LD("same", "same"));
    }

    [Fact]
    public void EnumToList_GivesValuesWithDescriptions()
    {
        var list = EnumHelper.EnumToList<TranslatorProvider>();
        // The values are the descriptions, so BableFish comes back as "Bable Fish".
        Assert.Equal(new[] { "Auto", "Google", "Bable Fish" }, list.Select(p => p.Value));
        Assert.Equal(TranslatorProvider.BableFish, list[2].Key);
        // A type argument that is not an enum throws ApplicationException, and a number with no
        // enum member comes back as its digits.
        Assert.Throws<ApplicationException>(() => EnumHelper.EnumToList<int>());
        Assert.Equal("7", EnumHelper.GetDescription((TranslatorProvider)7));
    }

    [Fact]
    public void MefRepository_ExportsTheCreditStrings()
    {
        using (var container = new CompositionContainer(new TypeCatalog(typeof(MEFRepository))))
        {
            // The catalog holds only MEFRepository, so that class must export both contract names.
            Assert.Equal(MEFRepository._strWebSite, container.GetExportedValue<string>("WebSite"));
            Assert.Contains("{2}", container.GetExportedValue<string>("SrtLogoFormat"));
        }
    }

    private static DataSet Tables(params string[] names)
    {
        DataSet ds = new DataSet();
        foreach (string name in names)
            ds.Tables.Add(name).Columns.Add(name + "Id", typeof(int));
        return ds;
    }

    [Fact]
    public void ShrinkDataSet_RenamesAndRestoresEachDataSet()
    {
        DataSet small = Tables("Words");
        // A one-table data set must pass through shrink and restore without throwing.
        TranslatorBase.ShrinkDataSet(small);
        TranslatorBase.RestoreDataSet(small);

        DataSet ds = Tables("Words", "Phrases");
        TranslatorBase.ShrinkDataSet(ds);
        // The second table and its first column get short names, and restore brings back the long
        // ones.
        Assert.Equal("FB", ds.Tables[1].TableName);
        Assert.Equal("Fa", ds.Tables[1].Columns[0].ColumnName);
        TranslatorBase.RestoreDataSet(ds);
        Assert.Equal("Phrases", ds.Tables[1].TableName);
        Assert.Equal("PhrasesId", ds.Tables[1].Columns[0].ColumnName);
    }

    private static DataSet Orders()
    {
        DataSet ds = new DataSet();
        DataTable customers = ds.Tables.Add("Customers");
        customers.Columns.Add("ID", typeof(int));
        customers.Columns.Add("Name", typeof(string));
        customers.Rows.Add(1, "Ann");
        customers.Rows.Add(2, "Bob");
        DataTable orders = ds.Tables.Add("Orders");
        orders.Columns.Add("ID", typeof(int));
        orders.Columns.Add("CustomerID", typeof(int));
        orders.Columns.Add("Amount", typeof(int));
        // Twice is an expression column, so its value follows Amount.
        orders.Columns.Add("Twice", typeof(int), "Amount * 2");
        orders.Rows.Add(10, 2, 5);
        orders.Rows.Add(11, 1, 7);
        orders.Rows.Add(12, 2, 9);
        ds.Relations.Add("CustOrders", customers.Columns["ID"], orders.Columns["CustomerID"]);
        return ds;
    }

    [Fact]
    public void SelectJoinInto_JoinsParentFieldsThroughTheRelation()
    {
        DataSet ds = Orders();
        DataTable dt;
        // "Amount Total" renames a field and "CustOrders.Name" reads the parent row. The filter
        // keeps orders 11 and 12, and the sort puts 9 before 7, so customer 2 gives Bob and
        // customer 1 gives Ann.
        Assert.True(new DataSetHelper(ds).SelectJoinInto("Joined", ds.Tables["Orders"], "Amount Total, Twice, CustOrders.Name Customer", "Amount > 5", "Amount DESC", out dt));
        Assert.Same(dt, ds.Tables["Joined"]);
        Assert.Equal(new[] { "Total", "Twice", "Customer" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(new object[] { 9, 18, "Bob", 7, 14, "Ann" }, dt.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
    }

    [Fact]
    public void SelectJoinInto_RenamesClashingFieldsAndRunsUnfilteredOnABadFilter()
    {
        DataSet ds = Orders();
        DataTable dt;
        // Both fields are named ID, so the second becomes ID1. The call returns false but still
        // fills dt in the orders' own row order.
        Assert.False(new DataSetHelper(ds).SelectJoinInto("Joined", ds.Tables["Orders"], "ID, CustOrders.ID", null, null, out dt));
        Assert.Equal(new object[] { 12, 2 }, dt.Rows[2].ItemArray);
        Assert.Equal("ID1", dt.Columns[1].ColumnName);

        // The filter names a column that does not exist, so all three orders stay in the result.
        Assert.False(new DataSetHelper(ds).SelectJoinInto("Joined", ds.Tables["Orders"], "ID", "Missing = 1", null, out dt));
        Assert.Equal(3, dt.Rows.Count);
    }
}
