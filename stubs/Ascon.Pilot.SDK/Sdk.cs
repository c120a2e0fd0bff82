// Stand-in for the Pilot SDK (Ascon.Pilot.SDK): the types PdfStamper names, shaped by its callers.
// The real SDK comes with the Pilot-ICE client, which no registry serves.
using System;
using System.Collections.Generic;
using System.IO;

namespace Ascon.Pilot.SDK
{
    public interface IPdfStamper
    {
        bool CanAddStamps(PdfDocumentContext context);
        void AddStamps(Stream stream, PdfStamperMode mode, PdfDocumentContext context);
        void OnStampPositionChanged(StampPositionArgs args);
    }

    // The real interface also has `FrameworkElement Editor`, which Pilot calls to show the settings page.
    // It is left out here: Mono has no WPF, and a class implementing a member typed with a WPF type
    // cannot be loaded there, so PdfStamper could not run at all. PdfStamper.Editor stays as written.
    public interface ISettingsFeature2
    {
        string Key { get; }
        string Title { get; }
        bool IsValid(string settingsItemValue);
        void SetValueProvider(ISettingValueProvider settingValueProvider);
    }

    public interface ISettingValueProvider
    {
        string GetValue();
        void SetValue(string value);
    }

    public interface IObjectModifier
    {
        IObjectBuilder Edit(IDataObject obj);
        void Apply();
    }

    public interface IObjectBuilder
    {
        void ReplaceFileInSnapshot(DateTime snapshotCreated, Guid fileId, string name, Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime);
        void AddFileInSnapshot(DateTime snapshotCreated, string name, Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, out Guid fileId);
    }

    public interface IFileProvider
    {
        Stream OpenRead(IFile file);
    }

    public interface IPersonalSettings
    {
        IEnumerable<string> GetCommonSettingValue(string key);
    }

    public interface IObjectsRepository
    {
        IEnumerable<IType> GetTypes();
    }

    public interface IType
    {
        string Name { get; }
        string Title { get; }
        bool IsService { get; }
        bool IsDeleted { get; }
        TypeKind Kind { get; }
        bool HasFiles { get; }
        byte[] SvgIcon { get; }
    }

    public enum TypeKind
    {
        User,
        Folder,
        System
    }

    public interface IDataObject
    {
        IType Type { get; }
        IFilesSnapshot ActualFileSnapshot { get; }
        IEnumerable<IFilesSnapshot> PreviousFileSnapshots { get; }
    }

    public interface IFilesSnapshot
    {
        DateTime Created { get; }
        IEnumerable<IFile> Files { get; }
    }

    public interface IFile
    {
        Guid Id { get; }
        string Name { get; }
        DateTime Created { get; }
        IEnumerable<ISignatureRequest> SignatureRequests { get; }
    }

    public interface ISignatureRequest
    {
        IEnumerable<string> Signs { get; }
        CadesType LastSignCadesType { get; }
        string Role { get; }
    }

    // In the order of growing strength, as Asn1Helper.GetCadesType climbs them.
    public enum CadesType
    {
        NotCades,
        Cades_BES,
        Cades_T,
        Cades_C,
        Cades_XL1,
        Cades_XL2,
        Cades_X1,
        Cades_A
    }

    public enum PdfStamperMode
    {
        // Stamps as rubber-stamp annotations, which the viewer lets the user move.
        Workflow,
        // Stamps drawn into the page content.
        Print
    }

    public class PdfDocumentContext
    {
        public IDataObject Document { get; set; }
        public DateTime Version { get; set; }
    }

    public class StampPositionArgs
    {
        public PdfDocumentContext Context { get; set; }
        public string StampId { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
