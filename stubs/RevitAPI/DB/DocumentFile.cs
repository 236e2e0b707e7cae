// Stand-in for Autodesk Revit's API: the document file. A "model" here is a JSON file (see RevitHost.cs for its layout);
// new projects get one level, its plan, a {3D} view and the two base points.
using System.Text.Json.Nodes;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    internal static class DocumentFile
    {
        private static readonly Dictionary<string, Func<Document, Element>> Classes = new()
        {
            ["Element"] = d => new Element(d),
            ["ElementType"] = d => new ElementType(d),
            ["ProjectInfo"] = d => new ProjectInfo(d),
            ["ProjectLocation"] = d => new ProjectLocation(d),
            ["BasePoint"] = d => new BasePoint(d),
            ["Level"] = d => new Level(d),
            ["Family"] = d => new Family(d),
            ["FamilySymbol"] = d => new FamilySymbol(d),
            ["FamilyInstance"] = d => new FamilyInstance(d),
            ["GroupType"] = d => new GroupType(d),
            ["Group"] = d => new Group(d),
            ["WallType"] = d => new WallType(d),
            ["Wall"] = d => new Wall(d),
            ["RevitLinkType"] = d => new RevitLinkType(d),
            ["RevitLinkInstance"] = d => new RevitLinkInstance(d),
            ["DataStorage"] = d => new DataStorage(d),
            ["SpatialElement"] = d => new SpatialElement(d),
            ["Room"] = d => new Architecture.Room(d),
            ["Material"] = d => new Material(d),
            ["ViewFamilyType"] = d => new ViewFamilyType(d),
            ["View"] = d => new View(d),
            ["View3D"] = d => new View3D(d),
            ["ViewPlan"] = d => new ViewPlan(d),
            ["SelectionFilterElement"] = d => new SelectionFilterElement(d),
            ["ParameterFilterElement"] = d => new ParameterFilterElement(d),
        };

        public static Element NewElement(Document document, string className) =>
            Classes.TryGetValue(className ?? "Element", out var make) ? make(document) : throw new InvalidDataException($"Unknown element class '{className}'.");

        public static Document Read(Application application, string path)
        {
            if (!File.Exists(path))
            {
                throw new Exceptions.FileNotFoundException($"The file {path} does not exist.");
            }

            var document = Load(application, path, null, null);
            document.OpenedFrom(path, new FileInfo(path).IsReadOnly);
            return document;
        }

        public static Document FromTemplate(Application application, string templatePath, bool family, string title)
        {
            if (!File.Exists(templatePath))
            {
                throw new Exceptions.FileNotFoundException($"The template {templatePath} does not exist.");
            }

            return Load(application, templatePath, family, title);
        }

        public static Document NewProject(Application application, string title)
        {
            var document = new Document(application, false, title);
            AddDefaults(document);
            var level = document.Add(new Level(document), BuiltInCategory.OST_Levels);
            level.SetName("Level 1");
            var planType = document.Add(new ViewFamilyType(document) { ViewFamily = ViewFamily.FloorPlan }, null);
            planType.SetName("Floor Plan");
            var view3DType = document.Add(new ViewFamilyType(document) { ViewFamily = ViewFamily.ThreeDimensional }, null);
            view3DType.SetName("3D View");
            var plan = NewView(document, typeof(ViewPlan), ViewType.FloorPlan, "Level 1", planType.Id);
            plan.LevelId = level.Id;
            NewView(document, typeof(View3D), ViewType.ThreeD, "{3D}", view3DType.Id);
            foreach (var (category, name) in new[] { (BuiltInCategory.OST_ProjectBasePoint, "Project Base Point"), (BuiltInCategory.OST_SharedBasePoint, "Survey Point") })
            {
                document.Add(new BasePoint(document), category).SetName(name);
            }

            document.ActiveView = plan;
            return document;
        }

        public static View NewView(Document document, Type viewClass, ViewType viewType, string name, ElementId typeId)
        {
            var view = (View)NewElement(document, viewClass.Name);
            view.ViewType = viewType;
            document.Add(view, BuiltInCategory.OST_Views);
            view.SetName(name);
            view.TypeId = typeId;
            view.AddParameter("View Name", StorageType.String, name, builtIn: BuiltInParameter.VIEW_NAME);
            return view;
        }

        /// <summary>Reads a model file. Elements may leave out their id (one is given) and everything but "class".</summary>
        private static Document Load(Application application, string path, bool? family, string title)
        {
            var root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? throw new InvalidDataException($"{path} is not a model file.");
            var document = new Document(application, family ?? (bool?)root["family"] ?? false, title ?? (string)root["title"] ?? Path.GetFileNameWithoutExtension(path));
            var elements = (JsonArray)root["elements"] ?? new JsonArray();
            var nextId = elements.Select(e => (long?)e["id"] ?? 0).DefaultIfEmpty(0).Max() + 1;
            foreach (JsonObject e in elements)
            {
                e["id"] ??= Math.Max(nextId++, 1000);
            }

            root["nextId"] = Math.Max(nextId, (long?)root["nextId"] ?? 1000);
            document.Restore(root);
            AddDefaults(document);
            return document;
        }

        private static void AddDefaults(Document document)
        {
            if (document.ProjectInformation == null)
            {
                document.Add(new ProjectInfo(document), BuiltInCategory.OST_ProjectInformation).SetName("Project Information");
            }

            if (document.ActiveProjectLocation == null)
            {
                document.Add(new ProjectLocation(document), null).SetName("Internal");
            }
        }
    }
}
