namespace Autodesk.GeometryUtilities.BRepAPI
{
    /// <summary>
    /// File format to save the B-rep.
    /// </summary>
    public enum BRepSaveFormat
    {
        /// <summary> Text format file, usually with ".smt" extension. </summary>
        SMT,
        /// <summary> Binary format file, usually with ".smb" extension. </summary>
        SMB,
        /// <summary> ACIS® SAT format, usually with ".sat" extension. </summary>
        SAT,
        /// <summary> ACIS® SAB format, usually with ".sab" extension. </summary>
        SAB
    }
}
