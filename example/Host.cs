// The host's part of the example: it builds the stand-in host program with a project read from a folder,
// loads the plug-in's classes by type name, creates the view model and runs typed commands on the UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Basics.Synchronizer;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.CommonServices.GenericBrowser;
using Siemens.Automation.CommonServices.GenericBrowser.Extensions;
using Siemens.Automation.CommonServices.GenericBrowser.LeafBrowsing;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.CommonServices.SettingsService;
using Siemens.Automation.CommonServices.FeedbackService;
using Siemens.Automation.FrameApplication.Menu;
using Siemens.Automation.FrameApplication.Navigation.Base.CommandHandling;
using Siemens.Automation.FrameApplication.SettingsEditor;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Openness.AddIn.Feature;
using Siemens.Automation.Openness.AddIn.Service;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.Util;
using Siemens.Automation.Vci.ViewModel.UI;
using Siemens.Automation.Vci.Workflow.BL;

namespace Example
{
    /// <summary>
    /// Every call into the plug-in goes through Ui.Run: loading its classes, creating the view
    /// model, each typed command and the final Dispose. Results and diagnostics all go to the one
    /// writer passed in.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Serves both as the namespace prefix and as the assembly name in "Type, Assembly"
        /// strings. For example, LoadPlugInDlc("VciViewProvider") resolves
        /// "Siemens.Automation.Vci.ViewModel.UI.VciViewProvider,
        /// Siemens.Automation.Vci.ViewModel.UI".
        /// </summary>
        private const string PlugIn = "Siemens.Automation.Vci.ViewModel.UI";
        /// <summary>
        /// Run and PickFilter put this in front of a short command name. For example, "Compile"
        /// becomes "Siemens.Automation.ViewModel.Vci.Compile", the same string as
        /// CompileCommandData.CommandId.
        /// </summary>
        private const string CommandPrefix = "Siemens.Automation.ViewModel.Vci.";
        /// <summary>
        /// These two type names pair up in RegisterDropCommand below, as the source type and the
        /// target type of each drop.
        /// </summary>
        private const string ProjectClipboardType = PlugIn + ".Browsables.ProjectClipboardBrowsable";
        private const string WorkspaceClipboardType = PlugIn + ".WorkspaceView.Browsing.WorkspaceClipboardBrowsable";

        /// <summary>
        /// Passed after the view model with every command, so the command data can pick out the
        /// callbacks they need by type.
        /// </summary>
        private readonly DialogCallbacks m_Callbacks = new DialogCallbacks();
        /// <summary>
        /// Created in the constructor with AddIns and cast to IDynamicMenuExtension by the "menu"
        /// command.
        /// </summary>
        private object m_MenuExtension;
        /// <summary>
        /// Cast to IPropertyViewControlInfoProvider by ChooseCompareTool.
        /// </summary>
        private object m_CompareToolBrowser;
        /// <summary>
        /// Remembers which cells Cell has already subscribed to, so reading a cell many times
        /// attaches only one handler.
        /// </summary>
        private readonly HashSet<IPropertyAdapter> m_BoundCells = new HashSet<IPropertyAdapter>();

        public Host(string projectFolder, TextWriter output)
        {
            Out = output;
            // The stand-in's feedback, log, menu and navigation print to the console of the host program.
            Console.SetOut(output);
            Context = new StandInWorkingContext();
            // The registrations below are keyed by name: some by literal type names, the rest by
            // typeof(...).FullName.
            var dlcs = (DlcRegistry)Context.DlcManager;
            Ui = new ThreadSynchronizer();
            Project = Project.LoadFromFolder(projectFolder);
            Workspace = new StandInWorkspace();
            // ConfigureAnswer can select this add-in either by its identifier "PlainFiles" or by
            // its name "Plain files".
            Workspace.InstalledAddIns.Add(new VciAddIn("Plain files", "PlainFiles"));
            // The workspace object carries the workspace as its IWorkspace service and is what
            // CreateViewModel receives.
            WorkspaceObject = new CoreObject("Workspace");
            WorkspaceObject.AddService(typeof(IWorkspace), Workspace);
            Processor = new CommandProcessor();
            Feedback = new FeedbackService();
            Settings = new SettingsService();
            Clipboard = new ClipboardService();
            AddIns = new StandInAddInManager();
            // The installed add-in brings its own items for the context menu of the workspace view.
            AddIns.AddContextMenuAddIn("PlainFiles", "Show file history", "Check file");

            dlcs.Register("Siemens.Automation.Basics.Synchronizer.ThreadSynchronizer", Ui);
            dlcs.Register("Siemens.Automation.ObjectFrame.CorePersistence", Project);
            dlcs.Register("Siemens.Automation.CommonServices.GenericBrowser", new GenericBrowser());
            dlcs.Register("Siemens.Automation.CommonServices.ClipboardService.Clipboard", Clipboard);
            dlcs.Register("Siemens.Automation.CommonServices.SettingsService", Settings);
            dlcs.Register("Siemens.Automation.CommonServices.PersistentLogging.LogListProvider", new LogListProvider());
            dlcs.Register("Siemens.Automation.Vci.Storage.BL.BusinessLogic.WorkspaceStorageQueryHelper", new WorkspaceStorageQueryHelper());
            dlcs.Register(typeof(ICommandProcessor).FullName, Processor);
            dlcs.Register(typeof(IFeedbackService).FullName, Feedback);
            dlcs.Register(typeof(ILogCreator).FullName, new LogCreator());
            dlcs.Register(typeof(IProgressService).FullName, new ProgressService());
            dlcs.Register(typeof(IFileInfoParserServiceManager).FullName, new FileInfoParserServiceManager());
            dlcs.Register(typeof(ILeafDrivenGenericBrowserFactory).FullName, new LeafDrivenGenericBrowserFactory());
            dlcs.Register(typeof(IAddInManager).FullName, AddIns);
            dlcs.Register(typeof(IFeatureInstanceManagerFactory).FullName, AddIns.FeatureInstanceManagerFactory);
            // Unlike the other registrations, this one also passes the name of IVciClientProvider
            // as a further argument.
            dlcs.Register(typeof(StandInClientProvider).FullName, new StandInClientProvider(Project), typeof(IVciClientProvider).FullName);

            // Handlers are added in this order: business logic, navigation, and then the plug-in's
            // own handler inside Ui.Run.
            Processor.AddHandler(new BusinessLogicHandler(Context) { Workspace = Workspace });
            Processor.AddHandler(new NavigationHandler());
            // The three drop pairs are project to workspace, workspace to project, and workspace
            // to workspace. Drop later reads the outcome from this same default clipboard target.
            Clipboard.DefaultClipboardTarget.RegisterDropCommand(ProjectClipboardType, WorkspaceClipboardType, CommandPrefix + "DragDropExport");
            Clipboard.DefaultClipboardTarget.RegisterDropCommand(WorkspaceClipboardType, ProjectClipboardType, CommandPrefix + "DragDropImport");
            Clipboard.DefaultClipboardTarget.RegisterDropCommand(WorkspaceClipboardType, WorkspaceClipboardType, CommandPrefix + "DragDropWorkspaceToWorkspace");

            // This block runs after every registration above, so the plug-in's objects are created
            // once the services they look up are in the registry.
            Ui.Run(() =>
            {
                var viewProvider = (IVciViewProvider)LoadPlugInDlc("VciViewProvider");
                Processor.AddHandler((ICommandHandler)LoadPlugInDlc("CommandHandler.CommandHandler"));
                // The two resolvers are loaded only so that LoadPlugInDlc attaches them to the
                // registry; their instances are not kept.
                LoadPlugInDlc("ProjectView.ClipboardService.ProjectClipboardResolver");
                LoadPlugInDlc("WorkspaceView.ClipboardService.WorkspaceClipboardResolver");
                m_MenuExtension = LoadPlugInDlc("VciWorkspaceViewDynamicMenuExtensionDlc", AddIns);
                m_CompareToolBrowser = LoadPlugInDlc("Providers.CompareToolBrowser");
                // The view model is created last, after the plug-in's command handler and
                // resolvers are in place.
                ViewModel = viewProvider.CreateViewModel(WorkspaceObject);
            });
        }

        public TextWriter Out { get; }
        public StandInWorkingContext Context { get; }
        public ThreadSynchronizer Ui { get; }
        public Project Project { get; }
        public CoreObject WorkspaceObject { get; }
        public StandInWorkspace Workspace { get; }
        public CommandProcessor Processor { get; }
        public FeedbackService Feedback { get; }
        public SettingsService Settings { get; }
        public ClipboardService Clipboard { get; }
        public StandInAddInManager AddIns { get; }
        public IVciViewModel ViewModel { get; private set; }

        /// <summary>The result of the last command that went through the command processor.</summary>
        public CommandResult LastResult { get; private set; }

        /// <summary>Runs one typed command on the UI thread; false for quit.</summary>
        public bool Execute(string line)
        {
            // A blank or all-space line gives no words and keeps the loop running.
            var words = Split(line);
            if (words.Count == 0)
            {
                return true;
            }
            var quit = false;
            Ui.Run(() =>
            {
                // Exceptions are caught inside the UI-thread call and printed, so a bad line does
                // not end the session. Examples are a missing argument (args[0] out of range), an
                // unknown row (ArgumentException) or an unknown enum name.
                try
                {
                    quit = Dispatch(words[0], words.Skip(1).ToList());
                }
                catch (Exception ex)
                {
                    Out.WriteLine("error: " + ex.Message);
                }
            });
            Ui.Flush();
            // Dispatch reports true only for "quit", so this returns false only then.
            return !quit;
        }

        public void Dispose()
        {
            // The view model is disposed on the UI thread before the synchronizer itself is
            // disposed.
            Ui.Run(() => ((IDisposable)ViewModel).Dispose());
            Ui.Dispose();
        }

        private object LoadPlugInDlc(string typeName, params object[] args)
        {
            // Passing true makes an unknown type name throw instead of returning null.
            var type = Type.GetType(PlugIn + "." + typeName + ", " + PlugIn, true);
            // NonPublic is included so that internal constructors can be used. The args go to
            // whichever constructor matches them, as AddIns does for the menu extension.
            var dlc = Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, args, null);
            ((DlcRegistry)Context.DlcManager).Attach(type.FullName, dlc, type.FullName);
            return dlc;
        }

        /// <summary>
        /// Arguments are indexed directly, so a missing one throws and is reported by Execute. The
        /// method returns true only for "quit".
        /// </summary>
        private bool Dispatch(string verb, List<string> args)
        {
            switch (verb)
            {
                case "show":
                    // Anything other than "workspace", including no argument at all, prints the
                    // whole project tree.
                    if (args.FirstOrDefault() == "workspace")
                    {
                        ShowWorkspace();
                    }
                    else
                    {
                        ShowProject(ViewModel.ProjectViewModel.RootBrowsable, 0);
                    }
                    break;
                case "configure":
                    // ConfigureAnswer travels among the command objects, where
                    // ConfigureWorkspaceCommandData finds it by its interface type. The add-in
                    // argument is optional.
                    Run("ConfigureWorkspace", new ConfigureAnswer(args[0], args.ElementAtOrDefault(1)));
                    break;
                case "cd":
                    Run("NavigateWorkspace", WorkspaceRow(args[0]));
                    break;
                case "refresh":
                    Run("RefreshWorkspace");
                    break;
                case "export":
                    // Rows before "->" are the sources and the word after it is the target. For
                    // example, "export A B -> Folder" drops project rows A and B on workspace row
                    // Folder. Without an arrow, the drop goes to the workspace view's default
                    // clipboard target.
                    Drop(Sources(args, ProjectRow), Target(args, WorkspaceRow, ViewModel.WorkspaceViewModel.DefaultClipboardTarget));
                    break;
                case "import":
                    Drop(Sources(args, WorkspaceRow), Target(args, ProjectRow, null));
                    break;
                case "move":
                    Drop(Sources(args, WorkspaceRow), Target(args, WorkspaceRow, ViewModel.WorkspaceViewModel.DefaultClipboardTarget));
                    break;
                case "sync-to-workspace":
                    // Each argument is a project path, so "sync-to-workspace A B/C" sends two
                    // rows.
                    Run("SyncToWorkspace", args.Select(ProjectRow).ToArray());
                    break;
                case "sync-to-project":
                    Run("SyncToProject", args.Select(ProjectRow).ToArray());
                    break;
                // For example, "link A x.txt" writes the current folder as the workspace path
                // adapter shows it, with "x.txt" appended directly. "link A x.txt WorkspacePath"
                // writes "x.txt" as it stands.
                case "link":
                    // Typed into the WorkspaceFile cell (a full path, as picked in the current workspace folder)
                    // or, when named, into the WorkspacePath cell (relative to the workspace root).
                    SetCell(ProjectRow(args[0]), args.ElementAtOrDefault(2) ?? "WorkspaceFile", args.ElementAtOrDefault(2) == "WorkspacePath"
                        ? args[1] : ViewModel.WorkspaceViewModel.GetWorkspacePathPropertyAdapter().PropertyValue + args[1]);
                    break;
                case "unlink":
                    Run("Unlink", args.Select(ProjectRow).ToArray());
                    break;
                case "action":
                    // The action must be a member name of the plug-in's SyncAction enum;
                    // Enum.Parse throws on any other name.
                    SetCell(ProjectRow(args[0]), "Action", Enum.Parse(ActionType, args[1]));
                    break;
                case "set-export":
                    Run("SetExportAction", args.Select(ProjectRow).ToArray());
                    break;
                case "set-import":
                    Run("SetImportAction", args.Select(ProjectRow).ToArray());
                    break;
                case "set-actions":
                case "set-actions-changed":
                    // For example, "set-actions Export A B" sends the objects [Export, A, B,
                    // ViewModel, callbacks]. The parsed action goes first, ahead of the rows.
                    Run(verb == "set-actions" ? "SetActionsForSelectedItems" : "SetActionsForSelectedItemsWithChanges",
                        args.Skip(1).Select(ProjectRow).Cast<object>().Prepend(Enum.Parse(ActionType, args[0])).ToArray());
                    break;
                case "reset-actions":
                    Run("ResetActionsForSelectedItems", args.Select(ProjectRow).ToArray());
                    break;
                case "execute-actions":
                    Run("ExecuteActionsForSelectedItems", args.Select(ProjectRow).ToArray());
                    break;
                case "filter":
                    // "filter" sets the project view's filter and "filter-workspace" sets the
                    // workspace view's.
                    PickFilter("Filter", args[0]);
                    break;
                case "filter-workspace":
                    PickFilter("FilterWorkspaceView", args[0]);
                    break;
                case "refresh-project":
                    Run("RefreshProjectView");
                    break;
                case "goto-project":
                    Run("GoToItemInPnv", ProjectRow(args[0]));
                    break;
                case "goto-file":
                    Run("GoToLinkedWorkspaceFile", ProjectRow(args[0]));
                    break;
                case "compile":
                    Run("Compile", args.Select(ProjectRow).ToArray());
                    break;
                case "compare":
                    Run("CompareWSFile", args.Select(ProjectRow).ToArray());
                    break;
                case "refresh-status":
                    Run("RefreshSyncStatus", ProjectRow(args[0]));
                    break;
                case "explorer":
                    Run("LaunchWorkspaceFileExplorer", args.Select(WorkspaceRow).ToArray());
                    break;
                // The printed menu lists what the plug-in adds for the named workspace row.
                case "menu":
                    ((IDynamicMenuExtension)m_MenuExtension).InitializeDynamicMenus(new PrintedMenu(Out, WorkspaceRow(args[0])));
                    break;
                case "compare-tool":
                    ChooseCompareTool(args[0]);
                    break;
                case "edit":
                    // This changes the project object's content directly, without a command, so
                    // the views see the change only on their next read.
                    Project.Find(args[0]).Content = string.Join(" ", args.Skip(1));
                    break;
                case "quit":
                    return true;
                default:
                    Out.WriteLine("unknown command: " + verb);
                    break;
            }
            return false;
        }

        /// <summary>
        /// The type is resolved again on each access and throws if it is not found.
        /// </summary>
        private static Type ActionType => Type.GetType(PlugIn + ".DataBinding.SyncAction, " + PlugIn, true);

        /// <summary>Sends a command of the plug-in through the command processor, as a menu or toolbar would.</summary>
        private CommandResult Run(string name, params object[] objects)
        {
            // The given objects come first, followed by ViewModel and m_Callbacks.
            // CommandObjects.Get drops any nulls, and the command data pick objects out by type.
            var command = new Command(CommandPrefix + name, objects.Concat(new object[] { ViewModel, m_Callbacks }).ToArray());
            LastResult = Processor.Execute(command);
            Report(LastResult);
            return LastResult;
        }

        private void Report(CommandResult result)
        {
            // A null result prints nothing; Drop sets LastResult to null when a drop is refused.
            if (result == null)
            {
                return;
            }
            // This prints, for example, "result: <code> (<message>)", where the part in brackets
            // appears only when the result holds an exception.
            Out.WriteLine("result: " + result.ReturnCode + (result.Exception != null ? " (" + result.Exception.Message + ")" : ""));
        }

        private void PickFilter(string name, string mode)
        {
            // The command is never executed. UpdateUI only fills in the filter box's property
            // container and the property name, and the mode is then written straight into that
            // adapter.
            var command = new Command(CommandPrefix + name, ViewModel, m_Callbacks);
            var update = new CommandUIUpdate();
            Processor.UpdateUI(command, update);
            var adapter = update.PropertyContainer[update.PropertyName];
            // The filter box lists the modes; a short name (Linked) stands for its mode (ShowLinkedObjects).
            var modeName = Enum.GetNames(adapter.PropertyType).Contains(mode) ? mode : "Show" + mode + "Objects";
            // Enum.Parse throws when neither the given word nor its "Show...Objects" form is a
            // member name.
            adapter.PropertyValue = Enum.Parse(adapter.PropertyType, modeName);
        }

        private void Drop(IEnumerable<IBrowsable> sources, IBrowsable target)
        {
            // A single cache collects the formats of every dragged source, and both the drag-over
            // and the drop read from it.
            var cache = new FormatterCache();
            foreach (var source in sources)
            {
                source.AccessService<IClipboardSource>().DoBeginDrag(cache);
            }
            // Copy and Move are allowed and the effect starts as None, so the drop goes ahead only
            // if DoDragOver sets an effect.
            var dragEventArgs = new DragEventArgs(null, 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
            var clipboardTarget = target.AccessService<IClipboardTarget>();
            clipboardTarget.DoDragOver(target, null, dragEventArgs, cache, PasteBehaviour.Default, Siemens.Automation.CommonServices.ClipboardService.MouseButton.Left, null);
            if (dragEventArgs.Effect == DragDropEffects.None)
            {
                Out.WriteLine("drop not allowed here");
                LastResult = null;
                return;
            }
            clipboardTarget.DoDragDrop(target, null, dragEventArgs, cache, PasteBehaviour.Default, Siemens.Automation.CommonServices.ClipboardService.MouseButton.Left, null);
            // The result comes from the default clipboard target, the one on which the drop
            // commands were registered.
            LastResult = Clipboard.DefaultClipboardTarget.LastResult;
            Report(LastResult);
        }

        private static IEnumerable<IBrowsable> Sources(List<string> args, Func<string, IBrowsable> find)
        {
            // Without "->", every argument is a source. ToList looks every row up at once, so an
            // unknown name throws before any drag begins.
            var arrow = args.IndexOf("->");
            return (arrow < 0 ? args : args.Take(arrow)).Select(find).ToList();
        }

        private static IBrowsable Target(List<string> args, Func<string, IBrowsable> find, IBrowsable fallback)
        {
            var arrow = args.IndexOf("->");
            // With "->" as the last word, args[arrow + 1] is out of range and throws. Execute
            // reports that error.
            return arrow < 0 ? fallback : find(args[arrow + 1]);
        }

        private void SetCell(IBrowsable row, string property, object value)
        {
            var adapter = row.AccessService<IPropertyContainer>()[property];
            // The validator is taken from the adapter's services or, failing that, from the
            // adapter itself. With neither, the value is set without a check.
            var validator = adapter.AccessService<IPropertyValidateValue>() ?? adapter as IPropertyValidateValue;
            var error = new ErrorInfo();
            // A rejected value is printed with its error text and the cell keeps its old value.
            if (validator != null && !validator.ValidateValue(value, null, null, error))
            {
                Out.WriteLine("rejected: " + error.ErrorDescription);
                return;
            }
            adapter.PropertyValue = value;
        }

        private void ChooseCompareTool(string program)
        {
            // The program is stored in PlatformOpenFileDialog.NextAnswer before the browse button
            // is clicked.
            PlatformOpenFileDialog.NextAnswer = program;
            var provider = (IPropertyViewControlInfoProvider)m_CompareToolBrowser;
            // A button with this name is handed to the provider's CheckInstanceAfterCreation,
            // clicked, and then disposed when the using block ends.
            using (var button = new Button { Name = "CompareToolBrowseButton" })
            {
                provider.CheckInstanceAfterCreation(button);
                button.PerformClick();
            }
            // The outcome is read back from the "Vci/Compare/Command" setting.
            Out.WriteLine("compare tool: " + Settings.GetValue("Vci/Compare/Command"));
        }

        /// <summary>Finds a row of the project view by its path of names below the project ("/" is the project itself).</summary>
        public IBrowsable ProjectRow(string path)
        {
            // Empty parts are dropped, so both "/" and "" return the root. "A/B" takes the first
            // child named A and then its first child named B. Any missing name throws, naming the
            // whole path.
            var row = ViewModel.ProjectViewModel.RootBrowsable;
            foreach (var name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                row = Children(row).FirstOrDefault(child => Equals(child.NameValue(), name))
                    ?? throw new ArgumentException("no object " + path);
            }
            return row;
        }

        /// <summary>Finds a row of the workspace view (current folder) by its name.</summary>
        public IBrowsable WorkspaceRow(string name)
        {
            // Trailing slashes and backslashes are trimmed on both sides, so "Folder\" matches a
            // row named "Folder/". Reading the name through Cell also subscribes to that cell.
            return WorkspaceRows().FirstOrDefault(row => Cell(row, "Workspace.Column.Name").TrimEnd('\\', '/') == name.TrimEnd('\\', '/'))
                ?? throw new ArgumentException("no workspace item " + name);
        }

        public IEnumerable<IBrowsable> WorkspaceRows()
        {
            // ToList takes a snapshot of the rows in the current folder.
            return ViewModel.WorkspaceViewModel.GetBrowsables().Cast<IBrowsable>().ToList();
        }

        public IEnumerable<IBrowsable> Children(IBrowsable row)
        {
            // Leaves return an empty sequence without asking the browser for children.
            var browser = ViewModel.ProjectViewModel.GenericBrowser;
            return browser.IsLeaf(row)
                ? Enumerable.Empty<IBrowsable>()
                : browser.GetChildren(row, BrowsableCollectionBehavior.ShowProgressWithDelay).Cast<IBrowsable>().ToList();
        }

        /// <summary>Reads a shown cell; like the host's grid it listens to the cell from then on to repaint it.</summary>
        public string Cell(IBrowsable row, string property)
        {
            // A row without a property container, or one without the property, reads as "".
            var cell = row.AccessService<IPropertyContainer>()?[property];
            // HashSet.Add returns false for a cell that is already bound, so each cell gets
            // exactly one empty handler.
            if (cell != null && m_BoundCells.Add(cell))
            {
                cell.PropertyChanged += (sender, e) => { };
            }
            var value = cell?.PropertyValue;
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Depth-first walk that prints the children of the row but not the row itself. Indentation
        /// is two spaces per level, so depth 2 gives four spaces, and names are padded to 20
        /// characters.
        /// </summary>
        private void ShowProject(IBrowsable row, int depth)
        {
            foreach (var child in Children(row))
            {
                Out.WriteLine("{0}{1,-20} Status={2} Action={3} WorkspacePath={4} WorkspaceFile={5}", new string(' ', depth * 2),
                    child.NameValue(), Cell(child, "Status"), Cell(child, "Action"), Cell(child, "WorkspacePath"), Cell(child, "WorkspaceFile"));
                ShowProject(child, depth + 1);
            }
        }

        private void ShowWorkspace()
        {
            Out.WriteLine("folder: " + ViewModel.WorkspaceViewModel.GetWorkspacePathPropertyAdapter().PropertyValue);
            foreach (var row in WorkspaceRows())
            {
                Out.WriteLine("  {0,-20} size={1} modified={2} content={3} type={4}", Cell(row, "Workspace.Column.Name"),
                    Cell(row, "Workspace.Column.Size"), Cell(row, "Workspace.Column.ModifyDate"), Cell(row, "Workspace.Column.Content"), Cell(row, "FileType"));
            }
        }

        /// <summary>
        /// For example, show "my file.txt" gives [show, my file.txt], and "" gives one empty word.
        /// Repeated spaces give no empty words, and a"b c"d gives "ab cd".
        /// </summary>
        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var quoted = false;
            var hadQuotes = false;
            var word = new System.Text.StringBuilder();
            // The added trailing space makes the last word flush like any other.
            foreach (var c in line.Trim() + " ")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    hadQuotes = true;
                }
                else if (c == ' ' && !quoted)
                {
                    if (word.Length > 0 || hadQuotes)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    hadQuotes = false;
                }
                else
                {
                    word.Append(c);
                }
            }
            return words;
        }

        /// <summary>The configure-workspace dialog, answered with what the user typed.</summary>
        private sealed class ConfigureAnswer : Siemens.Automation.Vci.ViewModel.UI.CommandData.IConfigureWorkspaceDataCallbackProvider
        {
            private readonly string m_Root;
            private readonly string m_AddIn;

            internal ConfigureAnswer(string root, string addIn)
            {
                m_Root = root;
                m_AddIn = addIn;
            }

            /// <summary>
            /// The root is validated through the adapter as IPropertyValidateValue. A rejection
            /// returns false with the adapter untouched, and the message reaches Out because the
            /// constructor redirected Console.
            /// </summary>
            public bool GetData(IPropertyAdapter workspaceRootPathAdapter, IPropertyAdapter versionControlAddInsAdapter)
            {
                var error = new ErrorInfo();
                if (!((IPropertyValidateValue)workspaceRootPathAdapter).ValidateValue(m_Root, null, null, error))
                {
                    Console.WriteLine("rejected: " + error.ErrorDescription);
                    return false;
                }
                workspaceRootPathAdapter.PropertyValue = m_Root;
                // With no add-in typed, the add-in adapter keeps its value.
                if (m_AddIn != null)
                {
                    // The dialog's drop-down offers the adapter's add-ins; the user picks one by its identifier or name.
                    var addIn = versionControlAddInsAdapter.TypeConverter.GetStandardValues().Cast<VciAddIn>()
                        .FirstOrDefault(item => item.Identifier == m_AddIn || item.AddInName == m_AddIn);
                    if (addIn == null)
                    {
                        Console.WriteLine("rejected: no add-in " + m_AddIn);
                        return false;
                    }
                    versionControlAddInsAdapter.PropertyValue = addIn;
                }
                return true;
            }
        }

        /// <summary>The context menu of a workspace item: prints what the plug-in adds.</summary>
        private sealed class PrintedMenu : IDynamicGroupMenuItemStructure
        {
            private readonly TextWriter m_Out;

            internal PrintedMenu(TextWriter output, IBrowsable item)
            {
                m_Out = output;
                // The menu's command objects are just the one workspace row it was built for.
                CommandObjects = new object[] { item };
            }

            public System.Collections.IEnumerable CommandObjects { get; }

            /// <summary>
            /// One line is printed per item the plug-in adds.
            /// </summary>
            public void AddDynamicCommandMenuItem(DynamicCommandMenuItemParams menuItemParams)
            {
                // The host's always-disabled command shows an item that can't be clicked.
                m_Out.WriteLine("menu item: " + menuItemParams.Text + (menuItemParams.CommandId == "Openness.AddIn.ContextMenu.AlwaysDisabled" ? " (disabled)" : ""));
            }
        }
    }
}
