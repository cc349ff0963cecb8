/*
 * Holds one process-wide BalloonsDatabase over Messages.db3 in the local application data folder.
 * The static constructor builds it on first use of the class, and InitDatabase can be called again
 * to replace it with a new connection.
 */
using System;
using System.IO;

namespace Balloons.Database
{
    public static class DatabaseInstance
    {
        private static BalloonsDatabase _database;
        public static BalloonsDatabase DB => _database;



        static DatabaseInstance()
        {
            InitDatabase();
        }

        public static void InitDatabase()
        {
            _database = new BalloonsDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Messages.db3"));
        }
    }
}
