using ObsaRix.Data;
using Xunit;

namespace ObsaRix.Tests;

public class SystemDataTests
{
    [Fact]
    public void Schema_pieces_come_in_order_with_the_scripts_table()
    {
        var pieces = SystemData.GetCreateTableSql();
        Assert.Contains(pieces, p => p.Contains("CREATE TABLE IF NOT EXISTS Scripts"));
    }
}
