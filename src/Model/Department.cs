/*
 * Holds a department's GUID, Tree and DWDM values.
 */
namespace Model
{
    public class Department
    {
        public string GUID { get; set; }
        public string Tree { get; set; }
        public string DWDM { get; set; }
    }
}
