/*
 * Enumerations for conversion results, adapter file formats and activity kinds; they hold no
 * logic.
 */
using log4net;

namespace FenvoDor
{
    enum ConversionResult
    {
        Failure,
        Success,
        Partial
    }

    internal enum AdapterType
    {
        Xml,
        Csv
    }

    internal enum ActivityType
    {
        Append,
        DeleteAll,
        Delete
    }
    
}
