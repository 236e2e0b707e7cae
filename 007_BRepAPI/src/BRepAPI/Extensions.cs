using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.BRepAPI;

public static class Extensions
{
    /// <summary>
    /// Adds a shell to the body. The body must contain at most one lump.
    /// If the body does not contain any lumps, a new lump is created.
    /// </summary>
    public static Shell AddShell(this Body body)
    {
        // With no lump, one is created here, so repeated calls keep adding shells to that first
        // lump.
        if (body.Lumps.Count > 1)
        {
            throw new AmbiguousDataException("Body has multiple lumps. Cannot add shell directly.");
        }

        var lump = body.Lumps.Count == 0 ? body.AddLump() : body.Lumps[0];
        return lump.AddShell();
    }
    /// <summary>
    /// Adds a face to the body. The body must contain at most one lump and one shell.
    /// If the body does not contain any lumps or shells, new entities are created.
    /// </summary>
    public static Face AddFace(this Body body, Surface surface, bool reversed)
    {
        // An empty body gains both a lump and a shell through this call and the overload it
        // delegates to.
        if (body.Lumps.Count > 1)
        {
            throw new AmbiguousDataException("Body has multiple lumps. Cannot add face directly.");
        }

        var lump = body.Lumps.Count == 0 ? body.AddLump() : body.Lumps[0];

        return AddFace(lump, surface, reversed);
    }
    /// <summary>
    /// Adds a face to the lump. The lump must contain at most one shell.
    /// If the lump does not contain any shells, a new shell is created.
    /// </summary>
    public static Face AddFace(this Lump lump, Surface surface, bool reversed)
    {
        // More than one shell leaves the target face container unclear, so this throws instead of
        // picking one.
        if (lump.Shells.Count > 1)
        {
            throw new AmbiguousDataException("Lump has multiple shells. Cannot add face directly.");
        }

        var shell = lump.Shells.Count == 0 ? lump.AddShell() : lump.Shells[0];
        return shell.AddFace(surface, reversed);
    }
}
