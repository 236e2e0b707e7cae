// Stand-in for the progress steps of Autodesk's Data Exchange SDK (Autodesk.DataExchange.ProgressManager.*): each
// operation has a fixed list of steps; a step marked complete is told to the registered listeners (the UI bridge).
using System.ComponentModel;
using System.Reflection;
using Autodesk.DataExchange.ProgressManager.Enums;
using Autodesk.DataExchange.ProgressManager.Interfaces;

namespace Autodesk.DataExchange.ProgressManager.Enums
{
    /// <summary>The operations that have progress steps; the UI names them by their description.</summary>
    public enum Operation
    {
        [Description("createExchange")] CreateExchange,
        [Description("updateExchange")] UpdateExchange,
        [Description("getLatestExchangeData")] GetLatestExchangeData,
        [Description("receiveWorkflow")] ReceiveWorkflow
    }

    public enum ProgressStepId { TranslateModel, UploadModelData, FinalizeExchange, FetchExchange, DownloadExchangeData, LoadExchange }
}

namespace Autodesk.DataExchange.ProgressManager.Interfaces
{
    public interface IProgressUpdateListener
    {
        void OnProgressUpdate(string stepId, double percentage);
    }

    public interface IProgressStepsManager
    {
        void RegisterProgressUpdateListener(IProgressUpdateListener listener);
        void SetActiveOperation(Operation operation);
        List<ProgressStep> GetProgressStepsByOperation(Operation operation);
        /// <summary>The step of the active operation (or of the first operation that has it); null if none has it.</summary>
        ProgressStep GetProgressStep(ProgressStepId stepId);
        void ResetProgressStepsForOperation(Operation operation);
    }
}

namespace Autodesk.DataExchange.ProgressManager.Utilities
{
    public static class EnumExtensions
    {
        /// <summary>The member of T whose [Description] (or name) is the text; null if none is.</summary>
        public static T? GetEnumFromDescription<T>(this string description) where T : struct, Enum
        {
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                string name = field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name;
                if (string.Equals(name, description, StringComparison.OrdinalIgnoreCase))
                {
                    return (T)field.GetValue(null);
                }
            }
            return null;
        }
    }
}

namespace Autodesk.DataExchange.ProgressManager
{
    public class ProgressStep
    {
        private readonly ProgressStepsManager manager;

        internal ProgressStep(ProgressStepsManager manager, ProgressStepId id)
        {
            this.manager = manager;
            Id = id.ToString();
        }

        public string Id { get; }
        public double Percentage { get; internal set; }

        public void MarkAsComplete()
        {
            Percentage = 100;
            manager.Notify(this);
        }
    }

    public class ProgressStepsManager : IProgressStepsManager
    {
        private readonly List<IProgressUpdateListener> listeners = new List<IProgressUpdateListener>();
        private readonly Dictionary<Operation, List<ProgressStep>> steps = new Dictionary<Operation, List<ProgressStep>>();
        private Operation? activeOperation;

        public ProgressStepsManager()
        {
            var send = new[] { ProgressStepId.TranslateModel, ProgressStepId.UploadModelData, ProgressStepId.FinalizeExchange };
            var receive = new[] { ProgressStepId.FetchExchange, ProgressStepId.DownloadExchangeData, ProgressStepId.LoadExchange };
            steps[Operation.CreateExchange] = send.Select(id => new ProgressStep(this, id)).ToList();
            steps[Operation.UpdateExchange] = send.Select(id => new ProgressStep(this, id)).ToList();
            steps[Operation.GetLatestExchangeData] = receive.Select(id => new ProgressStep(this, id)).ToList();
            steps[Operation.ReceiveWorkflow] = receive.Select(id => new ProgressStep(this, id)).ToList();
        }

        public void RegisterProgressUpdateListener(IProgressUpdateListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        public void SetActiveOperation(Operation operation)
        {
            activeOperation = operation;
        }

        public List<ProgressStep> GetProgressStepsByOperation(Operation operation)
        {
            return steps[operation];
        }

        public ProgressStep GetProgressStep(ProgressStepId stepId)
        {
            var candidates = activeOperation.HasValue ? steps[activeOperation.Value].Concat(steps.Values.SelectMany(s => s)) : steps.Values.SelectMany(s => s);
            return candidates.FirstOrDefault(step => step.Id == stepId.ToString());
        }

        public void ResetProgressStepsForOperation(Operation operation)
        {
            steps[operation].ForEach(step => step.Percentage = 0);
        }

        internal void Notify(ProgressStep step)
        {
            IProgressUpdateListener[] current;
            lock (listeners)
            {
                current = listeners.ToArray();
            }
            foreach (var listener in current)
            {
                listener.OnProgressUpdate(step.Id, step.Percentage);
            }
        }
    }
}
