/*
 * Checks the output of the fluent SQL builder. Each clause goes on its own line, WHERE and HAVING
 * conditions are grouped in parentheses and joined with AND or OR, and SQL() returns the statement
 * and resets the builder.
 */
using VALRELIO.Runtime.Core.Databases;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class SqlBuilderTests
    {
        [Fact]
        public void BuildsEachKindOfStatement()
        {
            // One builder is reused for all four statements, which works because SQL() resets it.
            SqlBuilder builder = new SqlBuilder();
            Assert.Equal("SELECT id, name\nFROM orders\nWHERE (id = @id)\nORDER BY name",
                builder.SELECT("id, name").FROM("orders").WHERE("id = @id").ORDER_BY("name").SQL());
            // Each VALUES call adds a column and its value to the two lists.
            Assert.Equal("INSERT INTO orders\n (id, name)\nVALUES (@id, @name)",
                builder.INSERT_INTO("orders").VALUES("id", "@id").VALUES("name", "@name").SQL());
            Assert.Equal("UPDATE orders\nSET name = @name\nWHERE (id = @id)",
                builder.UPDATE("orders").SET("name = @name").WHERE("id = @id").SQL());
            Assert.Equal("DELETE FROM orders\nWHERE (id = @id)",
                builder.DELETE_FROM("orders").WHERE("id = @id").SQL());
        }

        [Fact]
        public void GroupsConditionsWithAndOrAndResetsAfterSql()
        {
            SqlBuilder builder = new SqlBuilder();
            // Consecutive WHERE calls are ANDed inside one group; OR() and AND() start a new
            // parenthesized group.
            builder.SELECT_DISTINCT("name").FROM("orders").WHERE("a = 1").WHERE("b = 2").OR().WHERE("c = 3")
                .GROUP_BY("name").HAVING("COUNT(*) > 1").AND().HAVING("MAX(id) < 9");
            Assert.Equal("SELECT DISTINCT name\nFROM orders\nWHERE (a = 1 AND b = 2) \nOR (c = 3)\nGROUP BY name\nHAVING (COUNT(*) > 1) \nAND (MAX(id) < 9)",
                builder.SQL());
            // After a reset there is nothing to build, so SQL() returns null.
            Assert.Null(builder.SQL());
            Assert.Equal("SELECT id\nFROM orders", builder.SELECT("id").FROM("orders").SQL());
        }
    }
}
