// Stand-in for Altium Designer as the host: client, workspace, project and its documents.
// Altium Designer is not here; a program plays the host with these classes.
using System.Collections.Generic;
using DXP;
using SCH;

namespace EDP
{
    public interface IProject
    {
        int DM_LogicalDocumentCount();
        IDXPDocument DM_LogicalDocuments(int index);
        void DM_AddGeneratedDocument(string path);
    }
}

namespace Altium.DXP.EDProject.Document
{
    using global::DXP;
    using EDP;

    public class ProjectDocument : IDXPDocument
    {
        private readonly string kind;
        private readonly string fullPath;

        public ProjectDocument(string kind, string fullPath)
        {
            this.kind = kind;
            this.fullPath = fullPath;
        }

        public string DM_DocumentKind() => kind;

        public string DM_FullPath() => fullPath;
    }

    public class Project : IProject
    {
        public List<IDXPDocument> Documents { get; } = [];
        public List<string> GeneratedDocuments { get; } = [];

        public int DM_LogicalDocumentCount() => Documents.Count;

        public IDXPDocument DM_LogicalDocuments(int index) => Documents[index];

        public void DM_AddGeneratedDocument(string path)
        {
            GeneratedDocuments.Add(path);
        }
    }
}

namespace Altium
{
    using EDP;

    /// <summary>The host's client: its SCH server is the in-memory schematic server.</summary>
    public class Client : IClient
    {
        public SchServer SchServer { get; } = new();

        /// <summary>
        /// This does nothing in this stub, whereas Altium's client starts the named server.
        /// </summary>
        public void StartServer(string serverName)
        {
        }

        public object GetServerModuleByName(string serverName)
        {
            return serverName == "SCH" ? SchServer : null;
        }
    }

    public class WorkSpace : IDXPWorkSpace
    {
        public IProject FocusedProject { get; set; }
        public IDXPDocument FocusedDocument { get; set; }

        public IProject DM_FocusedProject() => FocusedProject;

        public IDXPDocument DM_FocusedDocument() => FocusedDocument;
    }

    public class Notification : INotification
    {
        private readonly string type;

        public Notification(string type)
        {
            this.type = type;
        }

        public string GetNotificationType() => type;
    }
}
