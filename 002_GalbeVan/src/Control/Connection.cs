using System;

namespace GalbeVan.Control
{
    /// <summary>
    /// Static values shared by every ServerMethod; they must be set before one is constructed,
    /// because the constructor reads them.
    /// </summary>
    class Connection
    {
        /// <summary>
        /// URL para o endereço completo dos serivços
        /// </summary>
        internal static string URL { get; set; }
        internal static TimeSpan Timeout { get; set; }
    }
}
