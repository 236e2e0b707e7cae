/*
 * Defines the library's exception hierarchy: BRepException as the common base and three
 * subclasses, each with the usual three constructors, so callers can catch any of them through the
 * base type.
 */
using System;
namespace Autodesk.GeometryUtilities.BRepAPI;

public class BRepException : System.Exception
{
    public BRepException() : base() { }
    public BRepException(string message) : base(message) { }
    public BRepException(string message, System.Exception innerException) : base(message, innerException) { }
}

public class EntityNotFoundException : BRepException
{
    public EntityNotFoundException() : base() { }
    public EntityNotFoundException(string message) : base(message) { }
    public EntityNotFoundException(string message, System.Exception innerException) : base(message, innerException) { }
}

public class DuplicateEntityException : BRepException
{
    public DuplicateEntityException() : base() { }
    public DuplicateEntityException(string message) : base(message) { }
    public DuplicateEntityException(string message, System.Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// The Extensions helpers throw this when a body has more than one lump or a lump has more than one
/// shell, so there is no single target to add to.
/// </summary>
public class AmbiguousDataException : BRepException
{
    public AmbiguousDataException() : base() { }
    public AmbiguousDataException(string message) : base(message) { }
    public AmbiguousDataException(string message, System.Exception innerException) : base(message, innerException) { }
}
