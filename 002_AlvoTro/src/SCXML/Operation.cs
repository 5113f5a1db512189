/*
 * Profile operations, saved or loaded, with Unknown as zero.
 */
using System.Xml.Serialization;

namespace AlvoTro.SCXML
{
    public enum Operation
    {
        Unknown, Saved, Loaded
    }
}
