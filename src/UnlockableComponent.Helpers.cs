/*
 * Keeps a packed definition as bytes and, once it is opened, an inner GH_Document whose cluster
 * hooks become this component's inputs and outputs, linked through the hook map. Write and Read
 * store the pack bytes, the unlock tier and the hook map, and store the inner document too unless
 * the pack reads as encrypted. Unlocking goes through PackUnlocker, and the native handle it
 * returns is held in nativeHandle until ResetState gives it up. PrepareState, FinishState and
 * FlushPending share the isDirty flag, and every state change ends by expiring the solution. Most
 * of the remaining members are one-line wrappers over host and framework calls, which the hook,
 * definition and dialog methods call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using WildBoar;

/// <summary>
/// The pack component's constructor, fields, saved state and the small wrappers its other parts
/// call. Its parameters are not registered here: they come from the hooks of the inner document.
/// </summary>
public partial class UnlockableComponent : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    /// <summary>
    /// Static, so every pack component shares the same bitmap.
    /// </summary>
    private static Bitmap icon;

    /// <summary>The packed definition, once the pack is opened.</summary>
    private GH_Document document;

    /// <summary>
    /// Pairs each component parameter's instance id with the id of the inner hook it stands for. It
    /// is readonly and is filled in place by Read. OpenDefinition walks it to find which hook of a
    /// cloned document gets which parameter's data.
    /// </summary>
    private readonly WbHookMap hookMap = new WbHookMap();

    /// <summary>The native library's hold on an unlocked pack; zero when none is held.</summary>
    private IntPtr nativeHandle;

    /// <summary>Set while a change to the pack waits to be finished.</summary>
    private bool isDirty;

    /// <summary>Wrong passwords in a row, and when the next try is allowed.</summary>
    private int MaskedValue;

    /// <summary>
    /// Starts at DateTime.MinValue, which any current time is later than.
    /// </summary>
    private DateTime StoredDate = DateTime.MinValue;

    /// <summary>
    /// Only the names, description, category and subcategory are set here.
    /// </summary>
    public UnlockableComponent()
        : base("WB电池包", "WBPack", "打包的电池：输入输出经由内部文档的挂接传递", "WildBoar", "Pack")
    {
    }

    /// <summary>
    /// The input list starts empty and is filled later from the inner document's input hooks.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
    }

    /// <summary>
    /// The output list starts empty and is filled later from the inner document's output hooks.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
    }

    /// <summary>Whether the inner document is open, so the component has data to solve with.</summary>
    internal bool HasData => document != null;

    /// <summary>The pack's bytes as stored and saved.</summary>
    internal byte[] Data => packBytes;

    /// <summary>Brings the component's shown state in line with its pack after packing.</summary>
    internal void RunUnlockStateMachine() => RefreshEditorState();

    /// <summary>The pack, its tier and the hook map are kept with the document; the inner definition too, unless the pack is encrypted.</summary>
    public override bool Write(GH_IWriter writer)
    {
        // An out argument is always assigned, so info is set even when the pack header can't be
        // read.
        PackUnlocker.PackInfo info;
        // A missing pack writes no entry, and Read checks ItemExists to turn that back into null.
        if (packBytes != null)
            writer.SetByteArray("PackBytes", packBytes);
        // The tier is stored as its integer value and cast back to the enum on reading.
        writer.SetInt32("UnlockTier", (int)unlockTier);
        // The hook map chunk is written every time, even when the map is empty.
        hookMap.Write(writer.CreateChunk("HookMap", 0));
        // The inner document is written when it is open and the pack does not read as encrypted.
        // That includes null or unreadable pack bytes, because TryReadPackInfo then returns false.
        // Only a readable, encrypted pack keeps the definition out of the file, leaving it inside
        // the pack bytes alone.
        if (document != null && !(PackUnlocker.TryReadPackInfo(packBytes, out info) && info.IsEncrypted))
            document.Write(writer.CreateChunk("Document", 0));
        // The component's own base state is written after the pack's entries.
        return base.Write(writer);
    }

    public override bool Read(GH_IReader reader)
    {
        // Matches Write: the entry exists only when there were pack bytes to store.
        packBytes = reader.ItemExists("PackBytes") ? reader.GetByteArray("PackBytes") : null;
        hookMap.Read(reader.FindChunk("HookMap", 0));
        // This chunk is present only when Write found an open document and no readable, encrypted
        // pack.
        GH_IReader inner = reader.FindChunk("Document", 0);
        if (inner != null)
        {
            // A document that fails to read is disposed rather than attached, so a half-read
            // definition never becomes the component's document.
            GH_Document doc = CreateDocument();
            if (doc.Read(inner))
                AttachToDocument(doc);
            else
                DisposeDocument(doc);
        }
        // The tier is read after the document, from the integer Write stored.
        unlockTier = (PackUnlocker.UnlockTier)reader.GetInt32("UnlockTier");
        return base.Read(reader);
    }

    /// <summary>The pack's own menu: the handlers its parts hold for it.</summary>
    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
        // Unpacking needs GetFlag. Saving and locking need pack bytes, and repacking and unlocking
        // need an open inner document. Finish, refresh and reset are always enabled.
        Menu_AppendItem(menu, "解包到画布", (s, e) => ConvertSelectionToCluster(), GetFlag(this));
        Menu_AppendItem(menu, "保存电池包…", OnSaveClick, packBytes != null);
        Menu_AppendItem(menu, "加锁 / 解锁…", OnToggleLockClicked, packBytes != null);
        Menu_AppendItem(menu, "重新打包…", OnPackClicked, document != null);
        Menu_AppendItem(menu, "解锁…", OnUnlockClicked, document != null);
        Menu_AppendItem(menu, "完成", OnFinishClicked);
        Menu_AppendItem(menu, "刷新", OnFlushClicked);
        Menu_AppendItem(menu, "重置", OnResetClicked);
    }

    /// <summary>No battery art ships with the plug-in, so the drawn padlock serves as the icon.</summary>
    private Bitmap GetBatteryImage() => null;

    private static IGH_Attributes CreateAttributes2(UnlockableComponent owner) => new WbComponentAttributes(owner);

    private static void AttachDocument(UnlockableComponent owner, GH_Document doc) => owner.AttachToDocument(doc);

    // ── Pack and unlock ──

    private static PackUnlocker.UnlockResult UnlockWithTier(byte[] data, string password, ref byte[] result, ref PackUnlocker.UnlockTier tier, ref IntPtr handle)
    {
        // The handle passes through a local and is copied back, so once the call returns the
        // caller's handle holds whatever the library left in it, whether the unlock succeeded or
        // not.
        nint warm = handle;
        PackUnlocker.UnlockResult r = PackUnlocker.TryUnlockPackWithHandle(data, password, ref result, ref tier, ref warm);
        handle = warm;
        return r;
    }

    private static void ReleaseUnlockHandle(IntPtr handle) => PackUnlocker.Release(handle);

    /// <summary>
    /// The ref is passed on as out, so info is overwritten even when the header can't be read.
    /// </summary>
    private static bool ReadPackInfo(byte[] data, ref PackUnlocker.PackInfo info) => PackUnlocker.TryReadPackInfo(data, out info);

    private static PackUnlocker.UnlockResult ApplyUnlockKey(UnlockableComponent owner, string key) => owner.ApplyLicenseKey(key);

    private static byte[] BuildPackage(byte[] chunk, string key, string password) => PackUnlocker.BuildPack(chunk, key, password);

    private static byte[] TransformWithKeys(IntPtr handle, byte[] data, string key, string password) => PackUnlocker.Repack(handle, data, key, password);

    /// <summary>From the fifth wrong password on, the wait doubles with each one: 1, 2, 4 … 64 minutes.</summary>
    private static TimeSpan GetRetryDelay(int failures) => TimeSpan.FromMinutes(1 << Math.Min(Math.Max(failures - 5, 0), 6));

    /// <summary>Writes the pack to the file; false when there is none or it can't be written.</summary>
    private static bool ApplyPath(UnlockableComponent owner, string path)
    {
        // Any exception from writing, such as a bad path or a denied folder, is turned into false.
        try
        {
            // With no pack the method returns before the file is touched, so an existing file
            // keeps its contents.
            if (owner.packBytes == null) return false;
            File.WriteAllBytes(path, owner.packBytes);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Whether the pack may be opened and changed: a plain pack, or one unlocked for editing.</summary>
    private static bool GetFlag(UnlockableComponent owner)
    {
        // Filled by TryReadPackInfo only when the owner is below the Edit tier.
        PackUnlocker.PackInfo info;
        // The Edit tier allows access whatever the bytes are. Otherwise the bytes must exist and
        // read as not encrypted. For example, tier None with a plain pack gives true, and tier
        // None with an encrypted or unreadable pack gives false.
        return owner.unlockTier == PackUnlocker.UnlockTier.Edit
            || (owner.packBytes != null && PackUnlocker.TryReadPackInfo(owner.packBytes, out info) && !info.IsEncrypted);
    }

    // ── State hooks ──

    /// <summary>Marks a change to the pack as begun.</summary>
    private static void PrepareState(UnlockableComponent owner) => owner.isDirty = true;

    /// <summary>Ends the change and solves again with the pack as it now is.</summary>
    private static void FinishState(UnlockableComponent owner)
    {
        // The pending change is marked as done before the solution expires.
        owner.isDirty = false;
        // Passing true expires this component and also asks its document to recompute.
        owner.ExpireSolution(true);
    }

    /// <summary>Finishes a change that is still open.</summary>
    private static void FlushPending(UnlockableComponent owner)
    {
        // A second call right after the first does nothing, because FinishState clears the flag.
        if (owner.isDirty)
            FinishState(owner);
    }

    /// <summary>Gives up the unlock: the held handle is freed and the pack drops to no access.</summary>
    private static void ResetState(UnlockableComponent owner)
    {
        // The handle is released before the tier drops, and the solution expires last so the
        // recompute sees tier None.
        owner.ReleaseHandle();
        owner.unlockTier = PackUnlocker.UnlockTier.None;
        owner.ExpireSolution(true);
    }

    /// <summary>Solves again after the inner definition changed; true while it is open.</summary>
    private static bool IsUnlockValid(UnlockableComponent owner)
    {
        // The solution is expired even when no inner document is open, and the return value only
        // reports whether one is.
        owner.ExpireSolution(true);
        return owner.document != null;
    }

    /// <summary>Whether the native library holds the unlocked pack.</summary>
    private static bool GetWwdState(UnlockableComponent owner) => owner.nativeHandle != IntPtr.Zero;

    /// <summary>Shows the text under the component; null shows nothing.</summary>
    private static void ExecuteWithText(UnlockableComponent owner, string text) => owner.Message = text;

    /// <summary>Asks for the two passwords of a pack (the second confirms the first when locking).</summary>
    private static bool TryGetNames(bool locking, ref string name, ref string key) => PasswordDialogs.ShowEntryDialog(locking, out name, out key);

    /// <summary>Asks for the compute password and the edit key a new pack gets; both may stay empty.</summary>
    private static bool TryGetPaths(ref string computePassword, ref string editKey) => PasswordDialogs.ShowEditDialog(out computePassword, out editKey);

    // ── Guards ──

    /// <summary>A host setting that turns the feature off; unset, it is on.</summary>
    private static bool ValidateName(string key) => Instances.Settings.GetValue(key, false);

    /// <summary>
    /// Works like ValidateName: the host setting is read with a default of false, so an unset key
    /// never blocks.
    /// </summary>
    private static bool RegisterKey(string key) => Instances.Settings.GetValue(key, false);

    /// <summary>The canvas's document is solving. (A double click's second press may start a drag, so a gesture doesn't count.)</summary>
    private static bool IsBusy() => Instances.ActiveCanvas?.Document?.SolutionState == GH_ProcessStep.Process;

    /// <summary>The canvas is being typed into.</summary>
    private static bool IsFlagEnabled() => Instances.ActiveCanvas != null && !Instances.ActiveCanvas.ModifiersEnabled;

    // ── Host wrappers ──

    private static void DisableGapHandling(IGH_DataAccess da) => da.DisableGapLogic();
    private static int GetIteration(IGH_DataAccess da) => da.Iteration;
    private static void PostRuntimeMessage(GH_ActiveObject owner, GH_RuntimeMessageLevel level, string text) => owner.AddRuntimeMessage(level, text);
    private static void SetDocumentEnabled(GH_Document doc, bool enabled) => doc.Enabled = enabled;
    private GH_ComponentParamServer GetComponentParams() => Params;
    private static List<IGH_Param> GetInputParams(GH_ComponentParamServer server) => server.Input;
    private static List<IGH_Param> GetOutputParams(GH_ComponentParamServer server) => server.Output;
    private static bool IsMappedParameter(WbHookMap map, IGH_Param param) => map.IsParameter(param);
    private static IGH_Param FindParamByHook(GH_Document doc, Guid hookId) => doc.FindObject(hookId, true) as IGH_Param;
    private static Guid GetParameterHook(WbHookMap map, IGH_Param param) => map.GetHook(param);

    /// <summary>An inner input hook hands on what it is given as its placeholder; any other parameter just drops its data.</summary>
    private static void ClearActiveData(IGH_Param param)
    {
        (param as GH_ClusterInputHook)?.ClearPlaceholderData();
        param.ClearData();
    }

    private static bool AddVolatileTree(IGH_Param param, IGH_Structure data)
    {
        if (param is GH_ClusterInputHook hook)
            hook.SetPlaceholderData(data);
        else
            param.AddVolatileDataTree(data);
        return true;
    }

    private static IGH_Structure GetVolatileData(IGH_Param param) => param.VolatileData;
    private static int GetPathCount(IGH_Structure data) => data.PathCount;
    private static void ExpireObjectSolution(IGH_Param param, bool recompute) => param.ExpireSolution(recompute);
    private static void StartNewSolution(GH_Document doc, bool expireAll) => doc.NewSolution(expireAll);
    private static void ClearStructure(IGH_Structure data) => data.Clear();
    private static void ReleaseResource(int hash) => GC.KeepAlive(hash);
    private static int GetHash(object value) => value.GetHashCode();
    private static void SetDocumentOwner(GH_Document doc, IGH_DocumentOwner owner) => doc.Owner = owner;
    private static IGH_DocumentOwner GetDocumentOwner(GH_Document doc) => doc.Owner;
    private static void SetDocumentNested(GH_Document doc, bool nested) => doc.IsNested = nested;
    private static void SetDocumentContext(GH_Document doc, GH_DocumentContext context) => doc.NewContext(context);
    private static void DeselectAllObjects(GH_Document doc) => doc.DeselectAll();
    private static IEnumerable<KeyValuePair<Guid, Guid>> GetParamHookPairs(WbHookMap map) => map.ParamToHook;
    /// <summary>
    /// Inputs are searched before outputs, and the first parameter with a matching instance id
    /// wins. The result is null when no parameter matches.
    /// </summary>
    private static IGH_Param FindParamById(GH_ComponentParamServer server, Guid id) => server.Input.Concat(server.Output).FirstOrDefault(p => p.InstanceGuid == id);
    private static GH_ComponentParamServer.IGH_SyncObject CreateSyncObject(GH_ComponentParamServer server) => server.EmitSyncObject();
    private static void SyncParams(GH_ComponentParamServer server, GH_ComponentParamServer.IGH_SyncObject sync) => server.Sync(sync);

    /// <summary>
    /// Each list is copied with ToList first, because unregistering removes items from the live
    /// list and enumerating it directly would throw. The isolate flag is passed unchanged to every
    /// unregister call.
    /// </summary>
    private static void ClearParams(GH_ComponentParamServer server, bool isolate)
    {
        foreach (IGH_Param p in server.Input.ToList()) server.UnregisterInputParameter(p, isolate);
        foreach (IGH_Param p in server.Output.ToList()) server.UnregisterOutputParameter(p, isolate);
    }

    private static void ClearHookMap(WbHookMap map) => map.Clear();
    private static void AddHookMapping(WbHookMap map, IGH_Param param, IGH_DocumentObject hook) => map.AddMapping(param, hook);
    private static void AddHookMapping(WbHookMap map, Guid paramId, Guid hookId) => map.AddMapping(paramId, hookId);
    private static WbHookMap CreateHookMap() => new WbHookMap();
    private GH_Document PingOwnerDocument() => OnPingDocument();

    /// <summary>The owner document's parameters changed: it is marked modified.</summary>
    private static void DestroyCache(GH_Document doc) => doc.Modified();

    private static void ExpireDocObjectSolution(IGH_DocumentObject obj, bool recompute) => obj.ExpireSolution(recompute);
    private static void DisposeDocument(GH_Document doc) => doc.Dispose();
    /// <summary>
    /// The hooks come in the document's object order. The array is a snapshot and is empty, not
    /// null, when the document has no input hooks.
    /// </summary>
    private static GH_ClusterInputHook[] GetClusterInputHooks(GH_Document doc) => doc.Objects.OfType<GH_ClusterInputHook>().ToArray();
    /// <summary>
    /// Same as the input case: objects are filtered by type into a snapshot array, which is empty
    /// when there are no output hooks.
    /// </summary>
    private static GH_ClusterOutputHook[] GetClusterOutputHooks(GH_Document doc) => doc.Objects.OfType<GH_ClusterOutputHook>().ToArray();
    private static Guid GetClusterInputId() => GH_ClusterInputHook.HookID;
    private static Guid GetClusterOutputId() => GH_ClusterOutputHook.HookID;
    private static void RegisterInput(GH_ComponentParamServer server, IGH_Param param) => server.RegisterInputParam(param);
    private static void RegisterOutput(GH_ComponentParamServer server, IGH_Param param) => server.RegisterOutputParam(param);
    private static IGH_DocumentObject EmitComponentObject(GH_ComponentServer server, Guid id) => server.EmitObject(id);
    private static GH_ComponentServer GetComponentServer() => Instances.ComponentServer;

    /// <summary>A new parameter of the same type and access.</summary>
    private static IGH_Param CreateParamDuplicate(IGH_Param param)
    {
        // Activator needs a public parameterless constructor on the parameter's type and throws
        // when there is none.
        IGH_Param copy = Activator.CreateInstance(param.GetType()) as IGH_Param;
        // Only the type and access are carried over. Names, data and sources are not, so the
        // caller sets those itself.
        if (copy != null)
            copy.Access = param.Access;
        return copy;
    }

    private static void ClearParamProxies(IGH_Param param) => param.RemoveAllSources();
    private static void RemoveParamEffects(IGH_Param param) => param.ClearData();
    private static IGH_Param CreateGenericParam() => new Param_GenericObject();
    private static string GetName(IGH_DocumentObject obj) => obj.Name;
    private static void SetName(IGH_DocumentObject obj, string text) => obj.Name = text;
    private static string GetNickName(IGH_DocumentObject obj) => obj.NickName;
    private static void SetNickName(IGH_DocumentObject obj, string text) => obj.NickName = text;
    private static string GetDescription(IGH_DocumentObject obj) => obj.Description;
    private static void SetDescription(IGH_DocumentObject obj, string text) => obj.Description = text;
    /// <summary>
    /// These read the same properties as GetName, GetNickName and GetDescription, and both sets of
    /// names are in use.
    /// </summary>
    private static string GetDocObjectName(IGH_DocumentObject obj) => obj.Name;
    private static string GetDocObjectNickName(IGH_DocumentObject obj) => obj.NickName;
    private static string GetDocDescription(IGH_DocumentObject obj) => obj.Description;
    private static void SetParamOptional(IGH_Param param, bool optional) => param.Optional = optional;
    private static void SetMutableNickName(IGH_Param param, bool mutable) => param.MutableNickName = mutable;
    /// <summary>
    /// The cast throws InvalidCastException for a parameter that does not derive from
    /// GH_DocumentObject.
    /// </summary>
    private static void RegenerateInstanceGuid(IGH_Param param) => ((GH_DocumentObject)param).NewInstanceGuid();
    private static Guid GetComponentGuid(IGH_DocumentObject obj) => obj.ComponentGuid;
    private static Guid GetInstanceGuid(IGH_DocumentObject obj) => obj.InstanceGuid;
    private GH_LooseChunk CreateLooseChunk(string name) => new GH_LooseChunk(name);
    private byte[] SerializeChunk(GH_LooseChunk chunk) => chunk.Serialize_Binary();
    private static void DeserializeChunk(GH_LooseChunk chunk, byte[] data) => chunk.Deserialize_Binary(data);
    private static GH_Document CreateDocument() => new GH_Document();
    private static bool ReadDocument(GH_Document doc, GH_LooseChunk chunk) => doc.Read(chunk);
    private bool WriteDocument(GH_Document doc, GH_LooseChunk chunk) => doc.Write(chunk);
    /// <summary>
    /// OpenDefinition registers the result with the document server and shows it on the canvas,
    /// while the original document stays with this component.
    /// </summary>
    private static GH_Document CloneDocument(GH_Document doc) => GH_Document.DuplicateDocument(doc);
    private static Type TypeFromHandle(RuntimeTypeHandle handle) => Type.GetTypeFromHandle(handle);
    /// <summary>
    /// GetMethod returns null when no method matches, and it throws AmbiguousMatchException when
    /// several overloads share the name.
    /// </summary>
    private static MethodInfo FindMethod(Type type, string name, BindingFlags flags) => type.GetMethod(name, flags);
    /// <summary>
    /// MethodInfo equality, so two lookups of the same method compare as equal.
    /// </summary>
    private static bool MethodsDiffer(MethodInfo a, MethodInfo b) => a != b;
    private static object InvokeMethod(MethodInfo method, object target, object[] args) => method.Invoke(target, args);
    private static GH_UndoRecord CreateUndoRecord(string name) => new GH_UndoRecord(name);
    private static IGH_UndoAction CreateGenericAction(IGH_DocumentObject obj) => new GH_GenericObjectAction(obj);
    private static void AddUndoAction(GH_UndoRecord record, IGH_UndoAction action) => record.AddAction(action);
    /// <summary>
    /// No undo record is pushed when the component has no owner document.
    /// </summary>
    private void RecordUndo(GH_UndoRecord record) => PingOwnerDocument()?.UndoServer.PushUndoRecord(record);
    private static IList<IGH_DocumentObject> GetDocumentObjects(GH_Document doc) => doc.Objects;
    private static RectangleF GetBounds(IGH_Attributes attributes) => attributes.Bounds;
    private static IGH_Attributes GetAttributes(IGH_DocumentObject obj) => obj.Attributes;
    private static bool IsNullOrEmptyText(string text) => string.IsNullOrEmpty(text);
    private static bool AreStringsEqual(string a, string b) => a == b;
    private static string CombineText(string a, string b) => a + b;
    private static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon);
    private static SaveFileDialog CreateSaveDialog() => new SaveFileDialog();
    private static void SetDialogTitle(FileDialog dialog, string title) => dialog.Title = title;
    private static void SetDialogFilter(FileDialog dialog, string filter) => dialog.Filter = filter;
    private static void SetDialogFileName(FileDialog dialog, string name) => dialog.FileName = name;
    private static void SetInitialDirectory(FileDialog dialog, string folder) => dialog.InitialDirectory = folder;
    private static string GetDefaultDirectory() => PasswordDialogs.ResolveDataFolder();
    private static DialogResult ShowDialogResult(CommonDialog dialog) => dialog.ShowDialog();
    private static string GetDialogFileName(FileDialog dialog) => dialog.FileName;
    private static GH_Canvas GetActiveCanvas() => Instances.ActiveCanvas;
    private static GH_DocumentServer GetDocumentServer() => Instances.DocumentServer;
    /// <summary>
    /// The server is enumerated as a plain IEnumerable, so callers cast each item to GH_Document
    /// themselves.
    /// </summary>
    private static IEnumerator GetServerEnumerator(GH_DocumentServer server) => ((IEnumerable)server).GetEnumerator();
    private static object GetCurrentItem(IEnumerator enumerator) => enumerator.Current;
    private static bool AdvanceEnumerator(IEnumerator enumerator) => enumerator.MoveNext();
    private static void DisposeObject(IDisposable disposable) => disposable.Dispose();
    private static Guid GetDocumentId(GH_Document doc) => doc.DocumentID;
    private static void AssignCanvasDocument(GH_Canvas canvas, GH_Document doc) => canvas.Document = doc;
    private static void AddServerDocument(GH_DocumentServer server, GH_Document doc) => server.AddDocument(doc);
    /// <summary>
    /// The index counts into Paths, in the range 0 to PathCount minus one.
    /// </summary>
    private static GH_Path GetStructurePath(IGH_Structure data, int index) => data.Paths[index];
    /// <summary>
    /// The branch is looked up again by its path, so both this and GetStructurePath use the same
    /// index.
    /// </summary>
    private static IList GetStructureBranch(IGH_Structure data, int index) => data.get_Branch(data.Paths[index]);
    private static IEnumerator GetEnumeratorOf(IEnumerable items) => items.GetEnumerator();
    private static void SetClusterPlaceholder(GH_ClusterInputHook hook, IGH_Structure data) => hook.SetPlaceholderData(data);
    private static GH_Viewport GetCanvasViewport(GH_Canvas canvas) => canvas.Viewport;
    private static Rectangle GetViewportScreenPort(GH_Viewport viewport) => viewport.ScreenPort;
    /// <summary>
    /// Each of X, Y, Width and Height is rounded on its own. For example, (10.4, 20.6, 99.5, 50.2)
    /// becomes (10, 21, 100, 50).
    /// </summary>
    private static Rectangle ToIntRectangle(RectangleF rect) => Rectangle.Round(rect);
    /// <summary>
    /// OpenDefinition passes false and then adds its own 5-pixel margin around the result.
    /// </summary>
    private static RectangleF GetDocumentBounds(GH_Document doc, bool includeLimits) => doc.BoundingBox(includeLimits);

    // ── Icon drawing ──

    private static Bitmap CreateBitmap(int width, int height, PixelFormat format) => new Bitmap(width, height, format);
    /// <summary>
    /// The returned Graphics must be disposed by the caller, as must the bitmaps, brushes and pens
    /// made by the helpers below.
    /// </summary>
    private static Graphics CreateGraphics(Image image) => Graphics.FromImage(image);
    private static void SetSmoothingMode(Graphics g, SmoothingMode mode) => g.SmoothingMode = mode;
    private static void ClearGraphics(Graphics g, Color colour) => g.Clear(colour);
    private static SolidBrush CreateSolidBrush(Color colour) => new SolidBrush(colour);
    private static Pen CreatePen(Color colour, float width) => new Pen(colour, width);
    private static void DrawArcShape(Graphics g, Pen pen, float x, float y, float w, float h, float start, float sweep) => g.DrawArc(pen, x, y, w, h, start, sweep);
    private static void FillEllipseShape(Graphics g, Brush brush, float x, float y, float w, float h) => g.FillEllipse(brush, x, y, w, h);

    /// <summary>A rectangle with corners rounded to the radius.</summary>
    private static void FillRoundedRect(Graphics g, Brush brush, float x, float y, float w, float h, float radius)
    {
        using (var path = new GraphicsPath())
        {
            // Each corner arc is drawn in a square whose side is twice the radius.
            float d = 2 * radius;
            // The arcs run clockwise from the top-left corner: 180 to 270 degrees, then top-right,
            // bottom-right and bottom-left. The path joins each arc to the next with a straight
            // edge. For example, x 0, y 0, w 20, h 10 and radius 3 put the four 6-wide squares at
            // (0,0), (14,0), (14,4) and (0,4).
            path.AddArc(x, y, d, d, 180, 90);
            path.AddArc(x + w - d, y, d, d, 270, 90);
            path.AddArc(x + w - d, y + h - d, d, d, 0, 90);
            path.AddArc(x, y + h - d, d, d, 90, 90);
            // Closing the figure adds the left edge, from the bottom-left arc back up to the start
            // of the top-left arc.
            path.CloseFigure();
            g.FillPath(brush, path);
        }
    }
}
