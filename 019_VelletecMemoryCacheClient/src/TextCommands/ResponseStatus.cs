namespace Velletec.MemoryCache.Client.TextCommands {
    /// <summary>
    /// Numeric values of the protocol response keywords; parsers match the leading word of each
    /// reply line.
    /// </summary>
    internal enum ResponseStatus {
        STORED = 0, // "STORED\r\n" to indicate success
        NOT_STORED = 1, // "NOT_STORED\r\n" to indicate the data was not stored, but not because of an error. This 
        // normally means that either that the condition for an "add" or a "replace" command 
        // wasn't met, or that the item is in a delete queue (see the "delete" command below).
        DELETED = 2, // "DELETED\r\n" to indicate the item was delete
        EXISTS = 3, // "EXISTS\r\n" to indicate that the item you are trying to store with a "cas" command 
        // has been modified since you last fetched it
        NOT_FOUND = 4, // "NOT_FOUND\r\n" to indicate the item you are trying to store with a "cas" command did 
        // not exist.

        // Protocol
        VALUE = 5, //"VALUE <key> <flags> <bytes> [<cas unique>]\r\n" This indicates success, and that the
        // key is the requested key and is <bytes> long. The client should next read <bytes> 
        // bytes followed by "\r\n" to obtain the actual value.
        KEY = 6,
        /// <summary>
        /// Ends multi-line replies such as retrievals, so readers keep consuming VALUE blocks until
        /// this arrives.
        /// </summary>
        END = 7, // "END\r\n" This indicates the end of the response.
        /// <summary>
        /// Reports an unknown command, whereas CLIENT_ERROR and SERVER_ERROR carry a message after
        /// the keyword.
        /// </summary>
        ERROR = 8, // "ERROR\r\n" to indicate the command itself is invalid (not supported by the server)
        CLIENT_ERROR = 9, // "CLIENT_ERROR <error>\r\n" to indicate the client sent bad data (invalid command line, 
        // etc.)
        SERVER_ERROR = 10 // "SERVER_ERROR <error>\r\n" to indicate there was some sort of server error preventing 
        // it from fulfilling the request.

    }
}
