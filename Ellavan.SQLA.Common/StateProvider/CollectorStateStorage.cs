using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.SQLA.Common.Helpers;

namespace Ellavan.SQLA.Common.StateProvider
{
    /// <summary>
    /// Keeps the states of a container's tasks in one file ("state&lt;containerId&gt;.xml") in the
    /// folder given; writers of the same container take turns through a named mutex.
    /// </summary>
    public sealed class CollectorStateStorage
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<TaskState>));

        private readonly string containerId;

        public CollectorStateStorage(string path, string containerId)
        {
            this.containerId = containerId;
            FilePath = Path.Combine(path, "state" + containerId + ".xml");
        }

        public string FilePath { get; }

        public void UpdateState(string taskId, TaskState state)
        {
            SyncHelper.ExecuteWithMutex(() =>
            {
                var states = ReadStates();
                states.RemoveAll(s => s.TaskId == taskId);
                states.Add(state);
                FileHelper.Save(FilePath, Serializer, states);
            }, "CollectorState" + containerId);
        }

        public List<TaskState> ReadStates()
        {
            return FileHelper.Load(FilePath, Serializer, () => new List<TaskState>());
        }

        public TaskState GetState(string taskId)
        {
            return ReadStates().FirstOrDefault(s => s.TaskId == taskId);
        }
    }
}
