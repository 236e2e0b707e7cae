// Stand-in for Autodesk Revit's API (Autodesk.Revit.DB): the kinds of element that 004_DEXConnector reads or creates.
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB
{
    public class ElementType : Element
    {
        internal ElementType(Document document) : base(document) { }

        /// <summary>
        /// Gives the category's name here, or an empty string when there is none; in Revit,
        /// FamilyName is the name of the type's family, not of its category.
        /// </summary>
        public virtual string FamilyName => Category?.Name ?? string.Empty;
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document) { }

        internal override bool IsDrawn => false;
    }

    public class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest;
            NorthSouth = northSouth;
            Elevation = elevation;
            Angle = angle;
        }

        public double EastWest { get; }
        public double NorthSouth { get; }
        public double Elevation { get; }
        public double Angle { get; }
    }

    /// <summary>Where the project sits relative to the survey: one position, the same for every point asked.</summary>
    public class ProjectLocation : Element
    {
        internal ProjectPosition Position = new ProjectPosition(0, 0, 0, 0);

        internal ProjectLocation(Document document) : base(document) { }

        public ProjectPosition GetProjectPosition(XYZ point) => Position;

        internal override void Write(JsonObject o)
        {
            base.Write(o);
            o["position"] = new JsonArray(Position.EastWest, Position.NorthSouth, Position.Elevation, Position.Angle);
        }

        internal override void Read(JsonObject o)
        {
            base.Read(o);
            if (o["position"] is JsonArray p)
            {
                Position = new ProjectPosition((double)p[0], (double)p[1], (double)p[2], (double)p[3]);
            }
        }
    }

    public class BasePoint : Element
    {
        internal BasePoint(Document document) : base(document) { }

        public XYZ Position => Placement.Origin;
        public bool IsShared => CategoryValue == BuiltInCategory.OST_SharedBasePoint;
    }

    public class Level : Element
    {
        internal Level(Document document) : base(document) { }

        public double Elevation => Placement.Origin.Z;
    }

    public class Family : Element
    {
        internal Family(Document document) : base(document) { }

        internal override bool IsDrawn => false;

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.FamilyId == Id).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        internal ElementId FamilyId = ElementId.InvalidElementId;

        internal FamilySymbol(Document document) : base(document) { }

        public bool IsActive { get; private set; }
        public Family Family => Document.GetElement(FamilyId) as Family;
        public override string FamilyName => Family?.Name ?? string.Empty;

        public void Activate()
        {
            Document.AssertModifiable();
            IsActive = true;
        }

        internal override void Write(JsonObject o)
        {
            base.Write(o);
            o["familyId"] = FamilyId.Value;
            o["active"] = IsActive;
        }

        internal override void Read(JsonObject o)
        {
            base.Read(o);
            FamilyId = new ElementId((long?)o["familyId"] ?? -1);
            IsActive = (bool?)o["active"] ?? false;
        }
    }

    public class FamilyInstance : Element
    {
        internal ElementId SuperComponentId = ElementId.InvalidElementId;

        internal FamilyInstance(Document document) : base(document) { }

        public FamilySymbol Symbol => Document.GetElement(TypeId) as FamilySymbol;
        public Element SuperComponent => Document.GetElement(SuperComponentId);

        internal override void Write(JsonObject o)
        {
            base.Write(o);
            o["superComponentId"] = SuperComponentId.Value;
        }

        internal override void Read(JsonObject o)
        {
            base.Read(o);
            SuperComponentId = new ElementId((long?)o["superComponentId"] ?? -1);
        }
    }

    public class GroupType : ElementType
    {
        internal GroupType(Document document) : base(document) { }
    }

    /// <summary>A group: its members carry its id; its box is theirs.</summary>
    public class Group : Element
    {
        internal Group(Document document) : base(document) { }

        public GroupType GroupType
        {
            get => Document.GetElement(TypeId) as GroupType;
            set
            {
                Document.AssertModifiable();
                TypeId = value.Id;
            }
        }

        public IList<ElementId> GetMemberIds() => Document.Elements.Where(e => e.GroupIdValue == Id).Select(e => e.Id).ToList();

        /// <summary>
        /// Here the group element stays in the document and only its members' group ids are
        /// cleared; in Revit, ungrouping deletes the group.
        /// </summary>
        public ICollection<ElementId> UngroupMembers()
        {
            Document.AssertModifiable();
            var members = GetMemberIds();
            foreach (var member in members)
            {
                Document.GetElement(member).GroupIdValue = ElementId.InvalidElementId;
            }

            return members;
        }

        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            return BoundingBoxXYZ.Around(GetMemberIds().Select(id => Document.GetElement(id).get_BoundingBox(view)).Where(b => b != null)
                .SelectMany(b => new[] { b.Min, b.Max }));
        }
    }

    public enum WallKind
    {
        Unknown,
        Basic,
        Curtain,
        Stacked,
    }

    public class WallType : ElementType
    {
        internal WallType(Document document) : base(document) { }

        public WallKind Kind { get; internal set; } = WallKind.Basic;

        internal override void Write(JsonObject o)
        {
            base.Write(o);
            o["kind"] = Kind.ToString();
        }

        internal override void Read(JsonObject o)
        {
            base.Read(o);
            Kind = Enum.TryParse<WallKind>((string)o["kind"], out var k) ? k : WallKind.Basic;
        }
    }

    public class Wall : Element
    {
        private const double Thickness = 0.5, DefaultHeight = 10;

        internal Wall(Document document) : base(document) { }

        public WallType WallType => Document.GetElement(TypeId) as WallType;

        /// <summary>A straight wall along the curve, on the level, of the document's first wall type.</summary>
        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            document.AssertModifiable();
            if (document.GetElement(levelId) is not Level level)
            {
                throw new Exceptions.ArgumentException("The level id is not a level of the document.");
            }

            // Takes the first wall type the document holds, and makes one when there is none;
            // Revit's overload uses the document's default wall type.
            var type = document.Elements.OfType<WallType>().FirstOrDefault();
            if (type == null)
            {
                type = document.Add(new WallType(document), BuiltInCategory.OST_Walls);
                type.SetName("Generic Wall");
            }

            var start = curve.GetEndPoint(0);
            var end = curve.GetEndPoint(1);
            var wall = document.Add(new Wall(document), BuiltInCategory.OST_Walls);
            wall.SetName(type.Name);
            wall.TypeId = type.Id;
            wall.LevelId = level.Id;
            wall.LocalMin = new XYZ(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y) - Thickness / 2, level.Elevation);
            wall.LocalMax = new XYZ(Math.Max(start.X, end.X), Math.Max(start.Y, end.Y) + Thickness / 2, level.Elevation + DefaultHeight);
            wall.AddParameter("Unconnected Height", StorageType.Double, DefaultHeight, builtIn: BuiltInParameter.WALL_USER_HEIGHT_PARAM);
            wall.AddParameter("Comments", StorageType.String, string.Empty, builtIn: BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
            wall.AddParameter("Structural", StorageType.Integer, structural ? 1 : 0);
            return wall;
        }
    }

    public class RevitLinkType : ElementType
    {
        internal string LinkPath;

        internal RevitLinkType(Document document) : base(document) { }

        /// <summary>
        /// Loaded here means only that a path is set and a file exists there; in Revit, IsLoaded
        /// reports whether the link is actually loaded in the session.
        /// </summary>
        internal bool Loaded => LinkPath != null && File.Exists(LinkPath);

        public static bool IsLoaded(Document document, ElementId typeId) => document.GetElement(typeId) is RevitLinkType { Loaded: true };

        internal override void Write(JsonObject o)
        {
            base.Write(o);
            o["path"] = LinkPath;
        }

        internal override void Read(JsonObject o)
        {
            base.Read(o);
            LinkPath = (string)o["path"];
        }
    }

    /// <summary>An instance of a linked model: its document is the file its type points at, opened on first use.</summary>
    public class RevitLinkInstance : Element
    {
        private Document _linked;

        internal RevitLinkInstance(Document document) : base(document) { }

        public Document GetLinkDocument()
        {
            if (_linked == null && Document.GetElement(TypeId) is RevitLinkType { Loaded: true } type)
            {
                _linked = DocumentFile.Read(Document.Application, type.LinkPath);
            }

            return _linked;
        }
    }

    public class DataStorage : Element
    {
        internal DataStorage(Document document) : base(document) { }

        internal override bool IsDrawn => false;

        public static DataStorage Create(Document document)
        {
            document.AssertModifiable();
            return document.Add(new DataStorage(document), null);
        }
    }

    public class SpatialElement : Element
    {
        internal SpatialElement(Document document) : base(document) { }

        /// <summary>
        /// The area of the element's box in plan, as a rectangle, or 0 with no box; in Revit, Area
        /// is computed from the room's actual boundaries.
        /// </summary>
        public double Area => LocalMin == null ? 0 : (LocalMax.X - LocalMin.X) * (LocalMax.Y - LocalMin.Y);
    }

    public enum ViewFamily
    {
        Invalid,
        ThreeDimensional,
        FloorPlan,
        CeilingPlan,
        Elevation,
        Section,
        Drafting,
        Schedule,
        Sheet,
    }

    public class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(Document document) : base(document) { }

        public ViewFamily ViewFamily { get; internal set; }

        internal override void Write(JsonObject o)
        {
            base.Write(o);
            o["viewFamily"] = ViewFamily.ToString();
        }

        internal override void Read(JsonObject o)
        {
            base.Read(o);
            ViewFamily = Enum.TryParse<ViewFamily>((string)o["viewFamily"], out var f) ? f : ViewFamily.Invalid;
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal Room(Document document) : base(document) { }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural,
        Beam,
        Brace,
        Column,
        Footing,
        UnknownFraming,
    }
}
