// Part of the SQL Server stand-in (a stand-in for Microsoft SQL Server that runs T-SQL on SQLite), not product code.
// Usage: mono SqlTool.exe <db file path> <script.sql> [<script.sql> ...]
using System;
using System.Data.Common;
using System.IO;

namespace SqlServerStandIn.Tool
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono SqlTool.exe <db file path> <script.sql> [<script.sql> ...]");
                return 2;
            }
            try
            {
                string path = Path.GetFullPath(args[0]);
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var cs = new DbConnectionStringBuilder { { "Data Source", path } }.ConnectionString;
                using (var c = new SqlServerConnection(cs))
                {
                    c.Open();
                    for (int i = 1; i < args.Length; i++)
                    {
                        Console.WriteLine("running " + args[i]);
                        ScriptRunner.Run(c, File.ReadAllText(args[i]));
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
        }
    }
}
