/*
 * Exposes the database script file name from resources and the version number 18.
 */
using System;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core.Reports.Database
{
    public static class DatabaseInfo
    {
        public static readonly string DatabaseScriptFileName = NonTranslatableResources.DatabaseScriptFileName;

        public static readonly int Version = 18; 
    }
}
