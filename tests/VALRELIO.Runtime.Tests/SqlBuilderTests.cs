using VALRELIO.Runtime.Core.Databases;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class SqlBuilderTests
    {
        [Fact]
        public void BuildsEachKindOfStatement()
        {
            SqlBuilder builder = new SqlBuilder();
            Assert.Equal("SELECT id, name\nFROM orders\nWHERE (id = @id)\nORDER BY name",
                builder.SELECT("id, name").FROM("orders").WHERE("id = @id").ORDER_BY("name").SQL());
            Assert.Equal("INSERT INTO orders\n (id, name)\nVALUES (@id, @name)",
                builder.INSERT_INTO("orders").VALUES("id", "@id").VALUES("name", "@name").SQL());
            Assert.Equal("UPDATE orders\nSET name = @name\nWHERE (id = @id)",
                builder.UPDATE("orders").SET("name = @name").WHERE("id = @id").SQL());
            Assert.Equal("DELETE FROM orders\nWHERE (id = @id)",
                builder.DELETE_FROM("orders").WHERE("id = @id").SQL());
        }
    }
}
