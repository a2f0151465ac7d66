/*
 * Builds T-SQL text for looking up, creating, dropping and altering databases, procedures, tables
 * and triggers, and returns it as strings for a caller to run. Names placed inside [ ] go through
 * EscapeBracketedName, and names placed inside single quotes have their quotes doubled. Other
 * arguments are put into the text as given. string.Format renders null arguments as empty text.
 */
using System;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    public static class DMLScriptsDB
    {
        public static string GetDBInfoByName(String dbname)
        {
            // The name is compared as a string literal, so each ' is doubled: O'Neil is emitted as
            // 'O''Neil'.
            return string.Format(
                @"use [master] SELECT * FROM sys.databases WHERE name = '{0}';",
                dbname?.Replace("'", "''") );
        } // GetDBInfoByName() --

        public static string DropTrigger(String dbname, String schema, string table)
        {
            // Every [ is stripped from schema and table before they are put into the resource
            // format, so [dbo becomes dbo.
            var rawschema = NormalizeName(schema);
            var rawtable = NormalizeName(table);
            // The same formatted text is used twice: with [[ collapsed to [ for the part before
            // the dot, and unchanged for the part after it.
            var quotedname = NormalizeQuotedName(string.Format(ResourceStrings.ResourceText14(), rawschema, rawtable));
            var name = string.Format(ResourceStrings.ResourceText14(), rawschema, rawtable);
            return string.Format(
                @"USE [{0}]; DROP TRIGGER IF EXISTS {1}.{2};",
                EscapeBracketedName(dbname), quotedname, name);
        } // DropTrigger() --

        public static string DropSP(String dbname, String spName)
        {
            return string.Format(
                @"USE [{0}] DROP PROCEDURE IF EXISTS {1}",
                EscapeBracketedName(dbname), spName );
        } // DropSP() --

        public static string DropTable(String dbname, String tbName)
        {
            return string.Format(
                @"USE [{0}] DROP TABLE IF EXISTS {1}",
                EscapeBracketedName(dbname), tbName);
        } // DropTable() --

        public static string DropDatabase(String dbname)
        {
            return string.Format(
                @"DROP DATABASE IF EXISTS [{0}]",
                EscapeBracketedName(dbname) );
        } // DropDatabase() --

        public static string DropServerTrigger(String trgName)
        {
            return string.Format(
                @"USE [master] DROP TRIGGER IF EXISTS {0} ON ALL SERVER",
                trgName );
        } // DropServerTrigger() --

        public static string DropDBTrigger(String trgName)
        {
            return string.Format(
                @" DROP TRIGGER IF EXISTS {0} ON DATABASE",
                trgName );
        } // DropDBTrigger() --

        public static string OnTRUSTWORTHY(String dbname)
        {
            return string.Format(
                @"USE [master] ALTER DATABASE [{0}] SET TRUSTWORTHY ON",
                EscapeBracketedName(dbname) );
        } // OnTRUSTWORTHY() --

        public static string CreateDB(String dbname)
        {
            return string.Format(
                @"CREATE DATABASE [{0}]",
                EscapeBracketedName(dbname) );
        } // CreateDB() --

        /// <summary>
        /// Doubles each ] so the value stays one identifier inside [ ]: a]b becomes a]]b and is
        /// emitted as [a]]b].
        /// </summary>
        private static string EscapeBracketedName(string x)
        {
            return x?.Replace("]", "]]");
        }

        /// <summary>
        /// Null or empty input is returned as is; otherwise every [[ pair becomes a single [.
        /// </summary>
        private static string NormalizeQuotedName(string x)
        {
            if (string.IsNullOrEmpty(x))
            {
                return x;
            }
            return x.Replace("[[", "[");
        }

        /// <summary>
        /// Removes every [ but keeps ], so [a] becomes a]. Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string NormalizeName(string x)
        {
            if (string.IsNullOrEmpty(x))
            {
                return x;
            }
            return x.Replace("[", "");
        }
    } // class DMLScriptsDB --
}
