namespace PrivaLio.SqlServerManagement
{
    /// <summary>
    /// Represents transport protocols that can be used by SQL Server service.
    /// </summary>
    public enum ServerProtocolType
    {      
        /// <summary>
        /// Explicit values fix the numbering, so adding members keeps existing ones stable.
        /// </summary>
        NamedPipes = 0,    
        SharedMemory = 1,    
        TCPIP = 2,    
        VIA = 3 
    }
}
