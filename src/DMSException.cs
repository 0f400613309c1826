using System;
using System.Data;

namespace Alnolin.DMS.Core
{
    /// <summary>
    /// Ein Objekt vom Typ DMSException.
    /// </summary>
    public class DMSException : Exception
    {
        /// <summary>
        /// Das IDbCommand, bei dessen Ausführung der Fehler aufgetreten ist.
        /// </summary>
        public IDbCommand FaultyCommand = null;

        /// <summary>
        /// Erstellt eine Neue DMSException.
        /// </summary>
        /// <param name="Message">Beschreibung des Fehlers.</param>
        public DMSException(string Message) : base(Message)
        {
        }

        /// <summary>
        /// Erstellt eine Neue DMSException.
        /// </summary>
        /// <param name="Message">Beschreibung des Fehlers.</param>
        /// <param name="InnerException">Auslösende SQLException.</param>
        public DMSException(string Message, Exception InnerException) : base(Message, InnerException)
        {
        }
    }
}
