/*
 * Builds SQL statement text from string fragments passed through chained calls. Each call either
 * sets the statement kind or appends its fragment to one list in the private SQLSegements object.
 * SQL() renders those lists in a fixed clause order for the chosen kind, then resets, so the same
 * builder can start the next statement. WHERE and HAVING also record which list AND() and OR()
 * should mark; without a marker, consecutive conditions are joined with AND. Fragments are copied
 * into the output exactly as given, with no quoting or escaping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace VALRELIO.Runtime.Core.Databases
{
    public class SqlBuilder
    {

        /// <summary>
        /// Marker added by AND(). SqlClause detects it by equality and skips the default
        /// conjunction around it. Because it closes one parenthesis and opens the next,
        /// WHERE("a=1").AND().WHERE("b=2") renders as "WHERE (a=1) \nAND (b=2)".
        /// </summary>
        private const string _AND_ = ") \nAND (";

        /// <summary>
        /// Marker added by OR(), handled like the AND marker. For example,
        /// WHERE("a=1").OR().WHERE("b=2") renders as "WHERE (a=1) \nOR (b=2)".
        /// </summary>
        private const string _OR_ = ") \nOR (";

        /// <summary>
        /// Holds every fragment of the statement in progress. RESET replaces it with a new object,
        /// and RESET runs at the end of each SQL() call.
        /// </summary>
        private SQLSegements localSQL = new SQLSegements();

        /// <summary>
        /// SQL() returns null for None. UPDATE, INSERT_INTO, SELECT and DELETE_FROM each overwrite
        /// the kind, so the last of them called decides which render method runs.
        /// </summary>
        public enum StatementType
        {
            None = 0,
            Delete,
            Insert,
            Select,
            Update
        }



        public SqlBuilder()
        {
            // Until a statement-kind method is called, SQL() returns null.
            this.GetSql().StatementType = StatementType.None;
        }

        /// <summary>
        /// Same as RESET: discards every pending fragment, the Distinct flag and the current AND/OR
        /// target.
        /// </summary>
        public SqlBuilder BEGIN()
        {
            return this.RESET();
        }

        public SqlBuilder RESET()
        {
            this.localSQL = new SQLSegements();

            return this;
        }

        public SqlBuilder UPDATE(string table)
        {
            this.GetSql().StatementType = StatementType.Update;
            this.GetSql().Tables.Add(table);
            return this;
        }

        /// <summary>
        /// SET fragments are joined with ", ", so SET("a=1").SET("b=2") renders as "SET a=1, b=2".
        /// </summary>
        public SqlBuilder SET(string sets)
        {
            this.GetSql().Sets.Add(sets);
            return this;
        }

        /// <summary>
        /// The reset in finally runs even if rendering throws. Because of it, a second SQL() call
        /// with no new fragments returns null.
        /// </summary>
        public string SQL()
        {
            try
            {
                return this.GetSql().sql();
            }
            finally
            {
                this.RESET();
            }
        }

        public SqlBuilder INSERT_INTO(string tableName)
        {
            this.GetSql().StatementType = StatementType.Insert;
            this.GetSql().Tables.Add(tableName);
            return this;
        }

        /// <summary>
        /// Each call appends one entry to Columns and one to Values, so entries pair up by call
        /// order. With table t, the output is "INSERT INTO t\n (c1, c2)\nVALUES (v1, v2)".
        /// </summary>
        public SqlBuilder VALUES(string columns, string values)
        {
            this.GetSql().Columns.Add(columns);
            this.GetSql().Values.Add(values);
            return this;
        }

        public SqlBuilder SELECT(string columns)
        {
            this.GetSql().StatementType = StatementType.Select;
            this.GetSql().Select.Add(columns);
            return this;
        }

        /// <summary>
        /// Distinct applies to the whole statement, so a later plain SELECT call still renders
        /// SELECT DISTINCT.
        /// </summary>
        public SqlBuilder SELECT_DISTINCT(string columns)
        {
            this.GetSql().Distinct = true;
            return this.SELECT(columns);
        }

        public SqlBuilder DELETE_FROM(string table)
        {
            this.GetSql().StatementType = StatementType.Delete;
            this.GetSql().Tables.Add(table);
            return this;
        }

        /// <summary>
        /// Shares the Tables list with UPDATE, INSERT_INTO and DELETE_FROM. SELECT joins multiple
        /// tables with ", ", while the other kinds join them with an empty conjunction.
        /// </summary>
        public SqlBuilder FROM(string table)
        {
            this.GetSql().Tables.Add(table);
            return this;
        }

        /// <summary>
        /// Each join list prefixes every entry after the first with a newline and its own keyword,
        /// so every fragment gets its own JOIN line; the ON condition must be inside the fragment.
        /// </summary>
        public SqlBuilder JOIN(string join)
        {
            this.GetSql().Join.Add(join);
            return this;

        }

        public SqlBuilder INNER_JOIN(string join)
        {
            this.GetSql().InnerJoin.Add(join);
            return this;

        }

        public SqlBuilder LEFT_OUTER_JOIN(string join)
        {
            this.GetSql().LeftOuterJoin.Add(join);
            return this;

        }

        public SqlBuilder RIGHT_OUTER_JOIN(string join)
        {
            this.GetSql().RightOuterJoin.Add(join);
            return this;

        }

        public SqlBuilder OUTER_JOIN(string join)
        {
            this.GetSql().OuterJoin.Add(join);
            return this;

        }

        /// <summary>
        /// Makes Where the list that later AND() and OR() calls mark.
        /// </summary>
        public SqlBuilder WHERE(string conditions)
        {
            this.GetSql().Where.Add(conditions);
            this.GetSql().LastList = this.GetSql().Where;
            return this;

        }

        /// <summary>
        /// Adds the marker to whichever list WHERE or HAVING last selected. Before either is
        /// called, the marker goes into LastList's initial list, which no render method reads.
        /// </summary>
        public SqlBuilder OR()
        {
            this.GetSql().LastList.Add(_OR_);
            return this;

        }

        public SqlBuilder AND()
        {
            this.GetSql().LastList.Add(_AND_);
            return this;

        }

        public SqlBuilder GROUP_BY(string columns)
        {
            this.GetSql().GroupBy.Add(columns);
            return this;
        }

        /// <summary>
        /// Makes Having the target of later AND() and OR() calls, so markers apply to HAVING rather
        /// than WHERE.
        /// </summary>
        public SqlBuilder HAVING(string conditions)
        {
            this.GetSql().Having.Add(conditions);
            this.GetSql().LastList = this.GetSql().Having;
            return this;

        }

        public SqlBuilder ORDER_BY(string columns)
        {
            this.GetSql().OrderBy.Add(columns);
            return this;

        }

        /// <summary>
        /// If the field is null, it is rebuilt through RESET, so every builder method receives a
        /// non-null segments object.
        /// </summary>
        private SQLSegements GetSql()
        {
            SQLSegements mySQL = this.localSQL;

            if (mySQL == null)
            {
                this.RESET();
                mySQL = this.localSQL;
            }

            return mySQL;

        }

        #region Private Class

        /// <summary>
        /// Holds one list per clause, plus the statement kind and the Distinct flag. SqlBuilder
        /// writes these fields directly and calls sql() to render them.
        /// </summary>
        private class SQLSegements
        {
            public StatementType StatementType;

            public List<string> Tables = new List<string>();

            public List<string> Join = new List<string>();

            public List<string> InnerJoin = new List<string>();

            public List<string> OuterJoin = new List<string>();

            public List<string> LeftOuterJoin = new List<string>();

            public List<string> RightOuterJoin = new List<string>();

            public List<string> Where = new List<string>();

            public List<string> Having = new List<string>();

            public List<string> GroupBy = new List<string>();

            public List<string> OrderBy = new List<string>();

            public List<string> Columns = new List<string>();

            public List<string> Values = new List<string>();

            public List<string> Sets = new List<string>();

            public List<string> Select = new List<string>();

            /// <summary>
            /// Reference to either Where or Having, set by WHERE or HAVING. AND() and OR() append
            /// to it.
            /// </summary>
            public List<string> LastList = new List<string>();

            public bool Distinct = false;

            /// <summary>
            /// Writes nothing for an empty list. Otherwise it adds a newline if the buffer already
            /// has text, then the keyword, a space and the open text. It puts the conjunction
            /// between adjacent parts unless either part is a marker. For example, Where
            /// ["a=1","b=2"] renders as "WHERE (a=1 AND b=2)".
            /// </summary>
            private void SqlClause(StringBuilder builder, string keyword, List<string> parts, string open, string close, string conjunction)
            {
                if (parts.Count != 0)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append("\n");
                    }
                    builder.Append(keyword);
                    builder.Append(" ");
                    builder.Append(open);

                    // Sentinel that never equals a marker, so the marker test on the previous part
                    // is always well defined; the i > 0 test alone skips the conjunction before
                    // the first part.
                    string last = "________";
                    for (int i = 0, n = parts.Count; i < n; i++)
                    {
                        string part = parts[i];
                        if (i > 0 &&
                                !part.Equals(_AND_) &&
                                !part.Equals(_OR_) &&
                                !last.Equals(_AND_) &&
                                !last.Equals(_OR_))
                        {
                            builder.Append(conjunction);
                        }
                        builder.Append(part);
                        last = part;
                    }
                    builder.Append(close);
                }
            }

            /// <summary>
            /// Clauses come out in this fixed order whatever order the builder methods were called
            /// in.
            /// </summary>
            private string SelectSQL()
            {
                StringBuilder buffer = new StringBuilder();

                if (this.Distinct)
                {
                    this.SqlClause(buffer, "SELECT DISTINCT", this.Select, "", "", ", ");
                }
                else
                {
                    this.SqlClause(buffer, "SELECT", this.Select, "", "", ", ");
                }

                this.SqlClause(buffer, "FROM", this.Tables, "", "", ", ");
                // Joins are grouped by kind (JOIN, INNER, OUTER, LEFT OUTER, RIGHT OUTER), not by
                // call order, so interleaved join calls of different kinds are reordered.
                this.SqlClause(buffer, "JOIN", this.Join, "", "", "\nJOIN ");
                this.SqlClause(buffer, "INNER JOIN", this.InnerJoin, "", "", "\nINNER JOIN ");
                this.SqlClause(buffer, "OUTER JOIN", this.OuterJoin, "", "", "\nOUTER JOIN ");
                this.SqlClause(buffer, "LEFT OUTER JOIN", this.LeftOuterJoin, "", "", "\nLEFT OUTER JOIN ");
                this.SqlClause(buffer, "RIGHT OUTER JOIN", this.RightOuterJoin, "", "", "\nRIGHT OUTER JOIN ");
                this.SqlClause(buffer, "WHERE", this.Where, "(", ")", " AND ");
                this.SqlClause(buffer, "GROUP BY", this.GroupBy, "", "", ", ");
                this.SqlClause(buffer, "HAVING", this.Having, "(", ")", " AND ");
                this.SqlClause(buffer, "ORDER BY", this.OrderBy, "", "", ", ");
                return buffer.ToString();
            }

            private string InsertSQL()
            {
                StringBuilder buffer = new StringBuilder();
                this.SqlClause(buffer, "INSERT INTO", this.Tables, "", "", "");
                this.SqlClause(buffer, "", this.Columns, "(", ")", ", ");
                this.SqlClause(buffer, "VALUES", this.Values, "(", ")", ", ");
                return buffer.ToString();
            }

            private string DeleteSQL()
            {
                StringBuilder buffer = new StringBuilder();
                this.SqlClause(buffer, "DELETE FROM", this.Tables, "", "", "");
                this.SqlClause(buffer, "WHERE", this.Where, "(", ")", " AND ");
                return buffer.ToString();
            }

            private string UpdateSQL()
            {
                StringBuilder buffer = new StringBuilder();
                this.SqlClause(buffer, "UPDATE", this.Tables, "", "", "");
                this.SqlClause(buffer, "SET", this.Sets, "", "", ", ");
                this.SqlClause(buffer, "WHERE", this.Where, "(", ")", " AND ");
                return buffer.ToString();
            }

            /// <summary>
            /// Chooses the render method from StatementType. None, or any other value, gives null.
            /// </summary>
            public string sql()
            {
                if (this.StatementType == StatementType.None)
                {
                    return null;
                }
                return this.StatementType == StatementType.Delete ? this.DeleteSQL()
                        : this.StatementType == StatementType.Insert ? this.InsertSQL()
                        : this.StatementType == StatementType.Select ? this.SelectSQL()
                        : this.StatementType == StatementType.Update ? this.UpdateSQL()
                        : null;
            }
        }

        #endregion Private Class
    }
}
