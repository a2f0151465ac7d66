/*
 * Holds T-SQL text templates for a store of earlier state. That state is sessions, objects
 * identified by ID and type with a GUID, property values per object and property, and a dictionary
 * of property names. The angle-bracket tokens are not valid SQL and must be replaced with values
 * before any template is executed. The tables from CreateTables must exist before the other
 * templates can run.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
    /// <summary>
    /// Contains SQL requests for operations with ConfigurationRepository
    /// </summary>
    public static class ConfRepQuery
    {
        /// <summary>
        /// PreviourSessions has no key, so this can return zero, one or several rows.
        /// </summary>
        public static string SelectSessionID = "SELECT SessionID FROM PreviourSessions";

        /// <summary>
        /// With no WHERE clause this sets every row to 0. On an empty table it changes nothing and
        /// adds no row.
        /// </summary>
        public static string ZeroSessionID = "UPDATE PreviourSessions SET SessionID = 0";

        /// <summary>
        /// None of the four tables has a primary key or unique constraint, so only the IF NOT
        /// EXISTS checks in the upsert templates prevent duplicate rows. A session row inserted
        /// without a value gets SessionID 0.
        /// </summary>
        public static string CreateTables
        {
            get
            {
                return @"
                    CREATE TABLE [PreviourSessions] (
                        [SessionID] INTEGER DEFAULT 0);

                    CREATE TABLE [PreviourObjects] (
                        [ID] INTEGER NOT NULL,
                        [Type] INTEGER NOT NULL,
                        [GUID] VARCHAR(100));

                    CREATE TABLE [PreviourPropertyValues] (
                        [ObjectType] INTEGER NOT NULL,
                        [ObjectID] INTEGER NOT NULL,
                        [PropertyID] INTEGER NOT NULL,
                        [PropertyValue] VARCHAR(300));

                    CREATE TABLE [PreviourPropertyDictionary] (
                        [PropertyID] INTEGER NOT NULL,
                        [PropertyName] VARCHAR(100) NOT NULL);
                ";
            }
        }

        /// <summary>
        /// Empties all four tables but keeps their definitions. The statements are separated only
        /// by line breaks, which T-SQL accepts.
        /// </summary>
        public static string DeleteTables
        {
            get
            {
                return @"
                    TRUNCATE TABLE [PreviourSessions]
                    TRUNCATE TABLE [PreviourObjects]
                    TRUNCATE TABLE [PreviourPropertyValues]
                    TRUNCATE TABLE [PreviourPropertyDictionary]
                ";
            }
        }

        public static string GetSessions
        {
            get
            {
                return @"
                    SELECT * FROM [PreviourSessions]
                ";
            }
        }

        /// <summary>
        /// This adds a row rather than replacing one, so rows accumulate unless RemoveSession runs
        /// first.
        /// </summary>
        public static string AddSession
        {
            get
            {
                return @"
                    INSERT INTO [PreviourSessions] ([SessionID]) VALUES (<SessionID>)
                ";
            }
        }

        public static string RemoveSession
        {
            get
            {
                return @"
                    DELETE FROM [PreviourSessions]
                ";
            }
        }

        /// <summary>
        /// The template puts no quotes around &lt;GUID&gt;, so the replacement must be a complete
        /// SQL literal for the VARCHAR column.
        /// </summary>
        public static string GetObject
        {
            get
            {
                return @"
                    SELECT ID FROM [PreviourObjects] WHERE [GUID] = <GUID> AND [Type] = <ObjectType>
                ";
            }
        }

        /// <summary>
        /// This returns property ID and value pairs. GetPropertyNameByID maps each ID to its name.
        /// </summary>
        public static string GetObjectProperties
        {
            get
            {
                return @"
                    SELECT [PropertyID], [PropertyValue] FROM [PreviourPropertyValues] WHERE [ObjectType] = <ObjectType> AND [ObjectID] = <ObjectID>
                ";
            }
        }

        public static string GetObjectTypeByID
        {
            get
            {
                return @"
                    SELECT [Type] FROM [PreviourObjects] WHERE [ID] = <ObjectID>
                ";
            }
        }

        public static string GetObjectGuidByID
        {
            get
            {
                return @"
                    SELECT [GUID] FROM [PreviourObjects] WHERE [ID] = <ObjectID>
                ";
            }
        }

        public static string GetPropertyNameByID
        {
            get
            {
                return @"
                    SELECT [PropertyName] FROM [PreviourPropertyDictionary] WHERE [PropertyID] = <PropertyID>
                ";
            }
        }

        public static string RemovePropertyValue
        {
            get
            {
                return @"
                    DELETE FROM [PreviourPropertyValues] WHERE [ObjectType] = <ObjectType> AND [ObjectID] = <ObjectID> AND [PropertyID] = <PropertyID>
                ";
            }
        }

        /// <summary>
        /// Each token appears several times, and every occurrence must be replaced. For example,
        /// with ObjectType 2, ObjectID 5 and PropertyID 7, the statement inserts a row if none
        /// matches all three values, and otherwise overwrites that row's PropertyValue.
        /// </summary>
        public static string AddOrUpdatePropertyValue
        {
            get
            {
                return @"
                    IF NOT EXISTS (SELECT * FROM [PreviourPropertyValues] WHERE [ObjectType] = <ObjectType> AND [ObjectID] = <ObjectID> AND [PropertyID] = <PropertyID>)
                        INSERT INTO [PreviourPropertyValues] ([ObjectType],[ObjectID],[PropertyID],[PropertyValue]) 
                            VALUES (<ObjectType>, <ObjectID>, <PropertyID>, <PropertyValue>)
                    ELSE
                        UPDATE [PreviourPropertyValues] SET [PropertyValue] = <PropertyValue> 
                            WHERE [ObjectType] = <ObjectType> AND [ObjectID] = <ObjectID> AND [PropertyID] = <PropertyID>
                ";
            }
        }

        /// <summary>
        /// This deletes only the object's property values. Its row in PreviourObjects remains.
        /// </summary>
        public static string RemoveObject
        {
            get
            {
                return @"
                    DELETE FROM [PreviourPropertyValues] WHERE [ObjectType] = <ObjectType> AND [ObjectID] = <ObjectID>
                ";
            }
        }

        /// <summary>
        /// A row is inserted only when none matches both ID and Type. An existing row is left
        /// unchanged, its GUID included.
        /// </summary>
        public static string AddOrUpdateObject
        {
            get
            {
                return @"hanko.systems
                    IF NOT EXISTS (SELECT * FROM [PreviourObjects] WHERE [ID] = <ID> AND [Type] = <Type>)
                        INSERT INTO [PreviourObjects] (ID,Type,GUID) VALUES (<ID>, <Type>, <GUID>);   
                ";
            }
        }

    }
}
