/*
 * Declares the connector's gateway to Revit: the application, active document and factory,
 * exchange update monitoring, login state, local storage updates, window focus and keyboard input,
 * view and category lookups by string id, task dialogs, family document creation and file opening.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RevitConnector.RevitAPI.Interfaces
{
    internal interface IRevitAPI
    {
        IExchangeUpdateMonitor ExchangeUpdateMonitor { get; set; }

        IRevitApplication Application { get; }
        IRevitDocument ActiveDocument { get; }

        IRevitFactory Factory { get; }

        Task UpdateLocalStorage(bool isAutoSaveDocument = true);

        string GetUserId();

        Task RemoveExchangeElementMap(params string[] exchangeIds);

        bool IsLoggedIn();

        bool IsLoginExpired();

        void ClearDocumentSelection();

        bool IsRevitBusy();

        bool SetForegroundWindow(nint windowHandle);

        void SendKeyboardEvent(byte virtualKey, byte scanCode, uint flags, uint extraInfo);

        /// <summary>
        /// Given a document, a view and the chosen categories, returns the category ids outside
        /// that choice; the flag controls whether linked categories are included.
        /// </summary>
        public List<IRevitElementId> GetNonSelectedCategoriesId(IRevitDocument idocument, IRevitView iselectedView, IEnumerable<IRevitElementId> iselectedCategories, bool includeLinkedCategories);

        public IRevitView3D GetView3DFromId(IRevitDocument idocument , string view3dId);

        /// <summary>
        /// Reports, from the given Revit version, whether OneElementPerTopLevelChild can be set as
        /// the import creation mode.
        /// </summary>
        bool CanSetOneElementPerTopLevelChild(System.Version revitVersion);

        public IRevitView GetViewFromId(IRevitDocument idocument, string view3dId);

        public IEnumerable<IRevitCategory> GetCategoriesInView(IRevitDocument document, string view3dId, bool includeLinkedCategories);

        void TaskDialogShow(string title, string message);


        IRevitDocument CreateNewFamilyDocument(string templatePath);


        IRevitDocument OpenDocumentFile(string filePath);

        void InitateRevitSSONETObserver();

        void SetRevitSSONETObserverApplicationManagerRunning();
    }
}
