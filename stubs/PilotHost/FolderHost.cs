// Stands in for the Pilot-ICE client's part: one document whose current file snapshot is a folder.
// The PDF is the document's file; each <Role>.sig is a CAdES-T signature of it with that role;
// settings.json is the value the settings page saved; files written by PdfStamper go back into the folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    public class HostType : IType
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public bool IsService { get; set; }
        public bool IsDeleted { get; set; }
        public TypeKind Kind { get; set; }
        public bool HasFiles { get; set; } = true;
        public byte[] SvgIcon { get; set; }
    }

    public class HostSignatureRequest : ISignatureRequest
    {
        public List<string> Signs { get; } = new List<string>();
        public CadesType LastSignCadesType { get; set; }
        public string Role { get; set; }
        IEnumerable<string> ISignatureRequest.Signs => Signs;
    }

    public class HostFile : IFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public List<ISignatureRequest> SignatureRequests { get; } = new List<ISignatureRequest>();
        IEnumerable<ISignatureRequest> IFile.SignatureRequests => SignatureRequests;
    }

    public class HostSnapshot : IFilesSnapshot
    {
        public DateTime Created { get; set; }
        public List<IFile> Files { get; } = new List<IFile>();
        IEnumerable<IFile> IFilesSnapshot.Files => Files;
    }

    public class HostDocument : IDataObject
    {
        public IType Type { get; set; }
        public IFilesSnapshot ActualFileSnapshot { get; set; }
        public IEnumerable<IFilesSnapshot> PreviousFileSnapshots { get; } = new List<IFilesSnapshot>();
    }

    public class FolderHost : IObjectModifier, IObjectBuilder, IFileProvider, IPersonalSettings, IObjectsRepository
    {
        public const string SettingsFile = "settings.json";
        readonly string _folder;
        readonly HostSnapshot _snapshot;
        readonly List<KeyValuePair<string, byte[]>> _pending = new List<KeyValuePair<string, byte[]>>();

        public FolderHost(string folder, string typeName)
        {
            _folder = folder;
            _snapshot = new HostSnapshot { Created = Directory.GetCreationTime(folder) };
            Document = new HostDocument { Type = new HostType { Name = typeName, Title = typeName }, ActualFileSnapshot = _snapshot };
            foreach (var path in Directory.GetFiles(folder).OrderBy(p => p, StringComparer.Ordinal))
                AddFile(Path.GetFileName(path));

            var pdf = _snapshot.Files.Cast<HostFile>().FirstOrDefault(f => f.Name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
            foreach (var sig in _snapshot.Files.Where(f => f.Name.EndsWith(".sig")).ToList())
            {
                var request = new HostSignatureRequest { Role = Path.GetFileNameWithoutExtension(sig.Name), LastSignCadesType = CadesType.Cades_T };
                request.Signs.Add(sig.Id.ToString());
                pdf?.SignatureRequests.Add(request);
            }
        }

        public HostDocument Document { get; }
        public PdfDocumentContext Context => new PdfDocumentContext { Document = Document, Version = _snapshot.Created };

        // The value Pilot keeps for a settings feature: settings.json, under the feature's key.
        public string SettingsKey { get; set; }

        public static Guid IdOf(string fileName)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(fileName)));
        }

        HostFile AddFile(string name)
        {
            var file = new HostFile { Id = IdOf(name), Name = name, Created = File.GetCreationTime(Path.Combine(_folder, name)) };
            _snapshot.Files.Add(file);
            return file;
        }

        public IEnumerable<string> GetCommonSettingValue(string key)
        {
            var path = Path.Combine(_folder, SettingsFile);
            return key == SettingsKey && File.Exists(path) ? new[] { File.ReadAllText(path) } : new string[0];
        }

        public IEnumerable<IType> GetTypes() => new[] { Document.Type };

        public Stream OpenRead(IFile file) => File.OpenRead(Path.Combine(_folder, file.Name));

        /// <summary>
        /// obj is not looked at: the stub hands back itself, so every edit lands in its one folder
        /// document. Pilot's Edit instead gives a builder for the object passed.
        /// </summary>
        public IObjectBuilder Edit(IDataObject obj) => this;

        public void ReplaceFileInSnapshot(DateTime snapshotCreated, Guid fileId, string name, Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            _snapshot.Files.RemoveAll(f => f.Id == fileId);
            AddFileInSnapshot(snapshotCreated, name, stream, creationTime, lastAccessTime, lastWriteTime, out _);
        }

        public void AddFileInSnapshot(DateTime snapshotCreated, string name, Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, out Guid fileId)
        {
            using (var content = new MemoryStream())
            {
                stream.CopyTo(content);
                _pending.Add(new KeyValuePair<string, byte[]>(name, content.ToArray()));
            }
            fileId = IdOf(name);
        }

        public void Apply()
        {
            foreach (var file in _pending)
            {
                File.WriteAllBytes(Path.Combine(_folder, file.Key), file.Value);
                AddFile(file.Key);
            }
            _pending.Clear();
        }
    }
}
