// Stand-in for DevExpress.Office, which no registry serves: the document units.
namespace DevExpress.Office
{
    public enum DocumentUnit { Document, Inch, Millimeter, Centimeter, Point }
}
