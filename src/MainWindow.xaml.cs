/*
 * Drives a reader from a WPF window: it reads a measurement stored on a tag, shows it as text or
 * plots, saves a log, and can write a new mode and profile choice to the tag. Button handlers and
 * later steps queue named command lists on the shared InterfaceControl.
 * IntControl_CommandResultChanged branches on each command's name and queues the next list, so
 * every flow is a chain of results and follow-up commands. IntControl_PreCommandExecute rewrites
 * the two password commands just before they are sent, using random bytes stored by an earlier
 * result. The private fields hold the state these callbacks share: read buffers, block sequence,
 * retry counter and the profile selection being edited. DataReadCompleted turns the collected
 * bytes into displayed values and log files.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using microsensys.DevTools;
using microsensys.DevTools.Communication;
using microsensys.DevTools.Communication.InterfaceControl;
using microsensys.DevTools.Communication.Protocols;
using microsensys.DevTools.Converter;
using TELID280_3Da_EvalTool.HelperTELID;
using TELID280_3Da_EvalTool.HelperUI;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace TELID280_3Da_EvalTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// APP_NAME is given to Tracer.Initialize, and APP_VERSION is added to the window title and
        /// written to the trace. Both are public static fields that can be assigned, not constants.
        /// </summary>
        public static string APP_NAME = "TELID®280.3Da evaluation tool";
        public static string APP_VERSION = "1.0.3";

        /// <summary>
        /// Null until Window_Loaded builds it from saved or default connection settings. Every
        /// command list, the three event subscriptions and the Dispose call at window close go
        /// through this one instance.
        /// </summary>
        private InterfaceControl m_IntControl = null;

        private const int NumMaxDataNotAvailable = 30; //Number of Check Data Available to do without responding in order to cancel operations (or NTAG can be found again)

        private bool m_StartUp = true; // use this flag to send start-up commands only the first time
        private bool m_IsScanOnlyOnKeyEnabled = false; //Variable to know if an additional command must be performed to Start scanning
        /// <summary>
        /// Set from each valid reader-information event. Both log writers receive it, so every
        /// saved transient or FFT log records which reader took the measurement.
        /// </summary>
        private int m_ReaderID = 0;
        /// <summary>
        /// Holds two bytes copied from positions 1 and 2 of the GET_RANDOM answer. The pre-send
        /// hook folds them into the password key. Both the Program button and the start of each
        /// write run reset it to null, so a value from an earlier session cannot reach a new
        /// password command.
        /// </summary>
        private byte[] m_RndBytes;


        /// <summary>
        /// Scratch buffer for one block. StartReadingSram clears it, each Read SRAM answer appends
        /// its bytes after the first byte, and the "Data Block read" handler checks byte 0 to
        /// decide what kind of block it holds.
        /// </summary>
        private List<byte> m_SramData;
        /// <summary>
        /// Everything accepted during one read run: first the block whose byte 0 is 0xF0, then data
        /// blocks in sequence order. Progress totals read 32 bytes from offset 4 of this list.
        /// DataReadCompleted parses everything after the first 256 bytes.
        /// </summary>
        private List<byte> m_ReadBytes;
        /// <summary>
        /// Sequence number (byte 3) of the last accepted data block. The next block is accepted
        /// only if its number is exactly one higher, wrapping from 255 to 0.
        /// </summary>
        private byte m_LastBlockReceived;
        /// <summary>
        /// The load-data progress bar's own foreground brush, captured once. SetStatusLabel uses it
        /// as the neutral status background, so the label can go back to it after an orange warning
        /// or a tomato error.
        /// </summary>
        private Brush m_DefaultProgressBarBrush = null;
        /// <summary>
        /// Counts data-available answers that were not ready, in a row. Any ready answer, each
        /// newly found tag and each automatic re-search set it back to zero. It is compared with
        /// NumMaxDataNotAvailable, so 31 misses in a row hit the limit.
        /// </summary>
        private int m_DataNotReadyErrorCounter;
        /// <summary>
        /// Set when the 0xF0 descriptor block is stored. From then on progress can be computed from
        /// that block, and a stalled transfer cancels the run instead of searching for the tag
        /// again.
        /// </summary>
        private bool m_ProfileParamBlockReceived;
        /// <summary>
        /// Becomes true on the first ready answer after the descriptor, or on a block whose byte 1
        /// has bit 0 set. Only after this are "(Waiting data)" shown and the stall limit enforced.
        /// </summary>
        private bool m_FirstDataBlockReceived;

        // this will be not null during the Read and Write Procedure
        private HelperTELID.ProfileSelection m_ProfileSelection = null;

        //********************************************************************************************************************************
        // Constructor
        //********************************************************************************************************************************
        public MainWindow()
        {
            InitializeComponent();
            Title += " (V " + APP_VERSION + ")";
            plotterTime.Legend.Visibility = Visibility.Collapsed;
            plotterNumber.Legend.Visibility = Visibility.Collapsed;
            grid_Fft.Visibility = Visibility.Hidden;

            // The three main action buttons start hidden. Both start-up button handlers make them
            // visible and collapse the start-up grid, so the first screen shows only the start-up
            // choices.
            button_Program.Visibility = System.Windows.Visibility.Hidden;
            button_Start.Visibility = System.Windows.Visibility.Hidden;
            button_Stop.Visibility = System.Windows.Visibility.Hidden;

            // The brush is stored before the status label uses it, so the first neutral status and
            // every later neutral status share the same background.
            m_DefaultProgressBarBrush = progressBar_LoadData.Foreground;
            label_Status.Background = m_DefaultProgressBarBrush;
            // 0 of 100 leaves the percentage text empty, because 0 * 100 / 100 is 0 and the method
            // only prints values above zero.
            SetLoadDataProgressBarValue(0, 100);

            Tracer.Initialize(APP_NAME);
            Tracer.WriteLine("App version: " + APP_VERSION);
        }

        //********************************************************************************************************************************
        // Window Events
        //********************************************************************************************************************************
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //--- load Port Settings ---
            ReaderConnectionSettings rcs;
            // Uses stored connection settings when they exist. Otherwise it uses a fresh settings
            // object with a fixed port type code and interface type code; these numbers are only
            // passed through here.
            if (ReaderConnectionSettings.ExistReaderConnectionSettings())
            {
                rcs = ReaderConnectionSettings.Load();
                Tracer.WriteLine("ReaderConnection Settings loaded");
            }
            else
            {
                rcs = new ReaderConnectionSettings();
                rcs.PortType = 4;
                rcs.InterfaceType = 1356;
            }

            //--- Init Interface control to whatever port and commands you wish
            m_IntControl = new InterfaceControl(rcs);
            Tracer.WriteLine("InterfaceControl initialized");

            //--- open port ---
            if (!m_IntControl.OpenPort())
            {
                // Environment.Exit ends the process at once. No event handlers are attached and no
                // communication thread starts, and the return after it is never reached.
                MessageBox.Show("Could not open port");
                Tracer.WriteLine("Error opening port");
                Environment.Exit(0);
                return;
            }
            Tracer.WriteLine("Port opened");

            //--- Associate Interface events to private function(Callbacks) ---
            m_IntControl.ReaderInformationChanged += new InterfaceControl.ReaderInformationEventHandler(IntControl_ReaderInformationChanged);
            // All three handlers are attached before StartCommunicationThread, so they are already
            // in place when the thread starts raising reader-information and command-result
            // events.
            m_IntControl.PreCommandExecute += new InterfaceControl.PreCommandSendEventHandler(IntControl_PreCommandExecute);
            m_IntControl.CommandResultChanged += new InterfaceControl.CommandResultEventHandler(IntControl_CommandResultChanged);

            //--- Start Communication thread ---
            m_IntControl.StartCommunicationThread(false);
            // After this, each command result arrives through IntControl_CommandResultChanged.
            // That handler wraps every UI change in Dispatcher.Invoke or in helpers that do so
            // themselves.
            Tracer.WriteLine("InterfaceControl Communication Thread started");

            Tracer.WriteLine("Window Loaded");
        }

        /// <summary>
        /// Runs when the window closes. The control exists only if Window_Loaded got past
        /// construction, so the null check covers a window closed before loading finished.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Tracer.WriteLine("Closing EventHandler");

            //--- Dispose InterfaceControl Class ---
            if (m_IntControl != null)
            {
                // Dispose is left to the InterfaceControl class. Nothing else here stops the
                // communication thread or closes the port.
                m_IntControl.Dispose();
                Tracer.WriteLine("InterfaceControl class Disposed");
            }

            Tracer.WriteLine("Disposed");
        }

        /// <summary>
        /// Starts a measurement read. It queues an optional display prompt and a tag search. The
        /// search result handler calls Ntag5Found, which begins polling for data, so the rest of
        /// the flow is driven entirely by command results.
        /// </summary>
        private void Button_Start_Click(object sender, RoutedEventArgs e)
        {
            button_Program.Visibility = System.Windows.Visibility.Visible;
            button_Start.Visibility = System.Windows.Visibility.Visible;
            button_Stop.Visibility = System.Windows.Visibility.Visible;
            // Collapsing the start-up grid here, and in the Program handler, hides its buttons.
            // SetStartButtonsEnabled later focuses whichever set is still visible.
            grid_StartupButtons.Visibility = System.Windows.Visibility.Collapsed;

            if(m_IntControl != null)
            {
                List<Command> cmdList = new List<Command>();
                // The flag comes from bit 0 of byte 12 of the start-up general-settings answer.
                // When it is set, the reader display first shows a text of 50 spaces followed by
                // the prompt, before the search.
                if (m_IsScanOnlyOnKeyEnabled == true)
                {
                    cmdList.Add(new Command("SET Pw_DISPLAY",
                        m_IntControl.getv4Command(0x10, iIDv4.Reader_CMDs.Display,
                            new byte[] { 0x00, 0x04, 0x11, 0x3C }.Concat(Encoding.ASCII.GetBytes(new string(' ', 50) + "Press SCAN")).ToArray()),
                        (CommandInfo.BaseWait)null,
                        new CommandInfo.ErrorHandling(true, true)));
                }
                // The search result is handled under this exact name. Renaming it means changing
                // the matching case in IntControl_CommandResultChanged, or the UID is never shown
                // and no read starts.
                cmdList.Add(new Command("Search for NTAG5",
                        m_IntControl.get3000Command(0x20, (byte[])null),
                        (CommandInfo.BaseWait)null,
                        new CommandInfo.ErrorHandling(false, false, false)));
                m_IntControl.StartSendingCommands(cmdList);
            }
            // Clearing must come before the new run sends results, because result handlers add new
            // line graphs and text that would otherwise pile onto the last run's output.
            ClearControls();
            // Passing null to BeginAnimation removes the running animation. Without this, the
            // animated value would keep overriding the Value assignment on the next line.
            progressBar_WAIT.BeginAnimation(ProgressBar.ValueProperty, null); //Clean Animations
            progressBar_WAIT.Value = progressBar_WAIT.Minimum;
            SetLoadDataProgressBarValue(0, 100);
            if (m_IsScanOnlyOnKeyEnabled == true)
            {
                SetStatusLabel("waiting POCKETwork scan", true, false);
            }
            else
            {
                SetStatusLabel("Searching...", true, false);
            }
            // Start and Program become disabled and Stop enabled. They switch back only through a
            // completion, error, cancel or profile-dialog path that calls
            // SetStartButtonsEnabled(true).
            SetStartButtonsEnabled(false);
        }

        /// <summary>
        /// Starts the configure flow. A tag search named for configuring leads to a security check,
        /// optional password setup and profile reads, and then to the profile selection dialog.
        /// </summary>
        private void Button_Program_Click(object sender, RoutedEventArgs e)
        {
            button_Program.Visibility = System.Windows.Visibility.Visible;
            button_Start.Visibility = System.Windows.Visibility.Visible;
            button_Stop.Visibility = System.Windows.Visibility.Visible;

            grid_StartupButtons.Visibility = System.Windows.Visibility.Collapsed;

            // Clearing both fields means the READ_* handlers build a fresh ProfileSelection for
            // this tag. The password hook also leaves the placeholder key bytes alone until a new
            // GET_RANDOM answer arrives.
            m_ProfileSelection = null;
            m_RndBytes = null;

            if (m_IntControl != null)
            {
                List<Command> cmdList = new List<Command>();
                if (m_IsScanOnlyOnKeyEnabled == true)
                {
                    cmdList.Add(new Command("SET Pw_DISPLAY",
                        m_IntControl.getv4Command(0x10, iIDv4.Reader_CMDs.Display,
                            new byte[] { 0x00, 0x04, 0x11, 0x3C }.Concat(Encoding.ASCII.GetBytes(new string(' ', 50) + "Press SCAN")).ToArray()),
                        (CommandInfo.BaseWait)null,
                        new CommandInfo.ErrorHandling(true, true)));
                }

                // This name routes the search result to Ntag5FoundToConfigure instead of
                // Ntag5Found, which is the only difference from the Start button's search.
                cmdList.Add(new Command("Search NTAG5 to Configure",
                        m_IntControl.get3000Command(0x20, (byte[])null),
                        (CommandInfo.BaseWait)null,
                        new CommandInfo.ErrorHandling(false, false, false)));

                m_IntControl.StartSendingCommands(cmdList);
            }
            ClearControls();
            progressBar_WAIT.BeginAnimation(ProgressBar.ValueProperty, null); //Clean Animations
            progressBar_WAIT.Value = progressBar_WAIT.Minimum;
            SetLoadDataProgressBarValue(0, 100);
            if (m_IsScanOnlyOnKeyEnabled == true)
            {
                SetStatusLabel("waiting POCKETwork scan", true, false);
            }
            else
            {
                SetStatusLabel("Searching...", true, false);
            }
            SetStartButtonsEnabled(false);
        }

        /// <summary>
        /// Queues the closing command pair and re-enables the start buttons at once, without
        /// waiting for the reader to answer.
        /// </summary>
        private void Button_Stop_Click(object sender, RoutedEventArgs e)
        {
            CancelCommunication();
            SetStartButtonsEnabled(true);
            SetStatusLabel("<Cancelled>", false, true);
        }
        /// <summary>
        /// Keeps the five axis value text boxes in step: scrolling any box that raises this event
        /// moves all five to the same vertical offset.
        /// </summary>
        private void TextBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            textBox_x.ScrollToVerticalOffset(e.VerticalOffset);
            textBox_y.ScrollToVerticalOffset(e.VerticalOffset);
            textBox_z.ScrollToVerticalOffset(e.VerticalOffset);
            textBox_r.ScrollToVerticalOffset(e.VerticalOffset);
            textBox_t.ScrollToVerticalOffset(e.VerticalOffset);
        }
        //********************************************************************************************************************************
        // IntControl Callbacks
        //********************************************************************************************************************************

        /// <summary>
        /// Callback for pre send command activity.
        /// </summary>
        /// <param name="_cmd">Command about to be sent.</param>
        private void IntControl_PreCommandExecute(Command _cmd)
        {
            // Runs just before each queued command is sent. Only the two password command names
            // are changed; every other command goes out as queued. Exceptions are written to the
            // trace and never reach the communication thread.
            try
            {
                // The area byte and fixed value are picked by name: the read-area name gets 0x40,
                // and every other name gets 0x80. The choice only matters for the two password
                // names handled in the switch.
                uint Api2Pwd = 0x00;
                byte password_area = 0;
                if(_cmd.Name == "SET_PASSWORD_AREA1read")
                {
                    password_area = 0x40;
                    Api2Pwd = 0x63608761;
                }
                else
                {
                    password_area = 0x80;
                    Api2Pwd = 0xB9527DD3;
                }

                switch (_cmd.Name)
                {
                    case "SET_PASSWORD_AREA1write":
                    case "SET_PASSWORD_AREA1read":
                        {
                            // If no GET_RANDOM answer has stored bytes yet, the command is sent
                            // unchanged, carrying the 0xFF placeholder key bytes from when it was
                            // queued.
                            if (m_RndBytes != null)
                            {
                                
                                // Byte 0 fills the top and third bytes and byte 1 fills the second
                                // and lowest bytes. For random bytes {0x12, 0x34} this gives
                                // 0x12341234.
                                uint rand = (uint)((m_RndBytes[0] * 0x1000000) + (m_RndBytes[1] * 0x10000) + (m_RndBytes[0] * 0x100) + m_RndBytes[1]);
                                // The key is the fixed per-area value XORed with the 32-bit value
                                // built from the two random bytes.
                                uint key = Api2Pwd ^ rand;
                                // Clearing and refilling the same list changes the frame in place.
                                // The reader then receives the computed key instead of the bytes
                                // the command was created with.
                                _cmd.Bytes.Clear();
                                // The key is written most significant byte first. A key of
                                // 0x12345678 becomes 0x12, 0x34, 0x56, 0x78 after the area byte.
                                _cmd.Bytes.AddRange(m_IntControl.get3000Command(0x7D, new byte[]
                                {
                                    0x02, 0x01, 0x01, 0x01, 0x00, 0x0A, 0x00, 0x00,
                                    0x12, 0xB3, 0x04,
                                    password_area, //Password Area
                                    (byte)((key & 0xFF000000)>>24), (byte)((key & 0xFF0000) >> 16), (byte)((key & 0xFF00) >> 8), (byte)((key & 0xFF) >> 0)
                                }));
                            }
                            break;
                        }
                }
            }
            catch (System.Exception _ex)
            {
                Tracer.WriteLine("PreCommand_EventHanlder Exception: " + _ex.Message + " ; Source: " + _ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles reader state changes. On the first valid reader information it shows the reader
        /// ID and queues the start-up list; later valid events only update m_ReaderID.
        /// </summary>
        private void IntControl_ReaderInformationChanged(object sender, ReaderInformationEventArgs e)
        {
            try
            {
                Tracer.WriteLine(e.readerState.ToString());
                switch (e.readerState)
                {
                    case ReaderState.InformationValid:
                        {
                            // The ID is stored on every valid event. The label and the start-up
                            // commands are handled only while m_StartUp is still true, and the
                            // flag is cleared right after the list is queued.
                            m_ReaderID = e.readerIDAsInteger;
                            //This action was added for applications that need to be performed when application starts up
                            if (m_StartUp == true)
                            {
                                //Display in the main window the Reader Id obtained
                                this.Dispatcher.Invoke(() =>
                                {
                                    // After the label update, the start-up list stops any script,
                                    // asks for general settings and sets auto-off. The
                                    // general-settings answer sets m_IsScanOnlyOnKeyEnabled, and
                                    // the auto-off answer enables the start buttons.
                                    label_ReaderId.Text = string.Format("Reader ID: {0}", e.readerIDAsInteger);
                                });

                                //---Set to the reader specific information and settings
                                List<Command> cmdList = new List<Command>
                                {
                                    new Command("STOP_SCRIPT",
                                        m_IntControl.getv4Command(0x10, iIDv4.Reader_CMDs.StopScript, iIDv4.StdParams.SET),
                                        (CommandInfo.BaseWait)null,
                                        new CommandInfo.ErrorHandling(true, true)),

                                    new Command("READER_GET_GENERAL",
                                        m_IntControl.get3000Command(0xE3, new byte[] { 0x00, 0x00, 0x00, 0x40 }),
                                        (CommandInfo.BaseWait)null,
                                        new CommandInfo.ErrorHandling(true, true)),

                                    new Command("Set Auto Off", iID3000Pro.CMDs.Reader_SetAutoOff(0xF0,m_IntControl.IsBTDevice))
                                };
                                //Send the list of commands
                                m_IntControl.StartSendingCommands(cmdList);

                                //Start Up commands issued
                                m_StartUp = false;
                            }
                            break;
                        }
                } // switch(readerstate)
            }
            catch (Exception _ex)
            {
                Tracer.WriteLine(_ex.ToString());
                Tracer.WriteLine(_ex.Message);
            }
        }

        /// <summary>
        /// Central result handler. Every command result is traced first. A result of 0 is handled
        /// by command name, while some non-zero results end a read or a write. Any exception inside
        /// is written to the trace and the event returns normally.
        /// </summary>
        private void IntControl_CommandResultChanged(object sender, CommandResultEventArgs e)
        {
            //you can log the activity done on each command sent
            Tracer.WriteCMD_Result((byte)e.Result, e.OperationName);
            try
            {
                // A zero result means the command succeeded. The names below must match the names
                // given when each command was queued, or the case is skipped by the default
                // branch.
                if (e.Result == 0) // Normal Case 
                {
                    switch (e.OperationName)
                    {
                        case "READER_GET_GENERAL":
                        {
                            if (e.Data != null && e.Data.Count >= 13)
                            {
                                // Needs at least 13 bytes. Bit 0 of byte 12 turns on the display
                                // prompt before each search: 0x05 turns it on, 0x04 turns it off.
                                m_IsScanOnlyOnKeyEnabled = (e.Data[12] & 0x01) != 0;
                            }
                                break;
                        }
                        // Auto-off is the last command of the start-up list. Enabling the buttons
                        // here means they unlock only after the start-up sequence has answered
                        // successfully.
                        case "Set Auto Off":
                            {
                                    SetStartButtonsEnabled(true);
                                break;
                            }
                        // The search answer is the tag UID. It is shown as hex and a new read is
                        // started; Ntag5Found resets the buffers and flags before polling.
                        case "Search for NTAG5":
                            {
                                //e.Data is the UID
                                //Display on the main window the UID found;
                                this.Dispatcher.Invoke(() =>
                                {
                                    textBlock_Uid.Text = HEXString.FromByteArray(e.Data.ToArray());
                                });

                                Ntag5Found();
                                break;
                            }
                        // Same display as the read search, but the UID bytes go on to build the
                        // SELECT and security-check commands.
                        case "Search NTAG5 to Configure":
                            {
                                //e.Data is the UID
                                //Display on the main window the UID found;
                                this.Dispatcher.Invoke(() =>
                                {
                                    textBlock_Uid.Text = HEXString.FromByteArray(e.Data.ToArray());
                                });

                                Ntag5FoundToConfigure(e.Data.ToArray());
                                break;
                            }
                        case "Check NTAG5 security":
                            {
                                bool performSetPassword = false;
                                // A set-password run is chosen only when at least five bytes came
                                // back with byte 0 and byte 3 equal to 0 and byte 4 equal to 1.
                                // For example, {0,x,x,0,1} selects it, while {0,x,x,0,0} goes
                                // straight to the reads.
                                if ((e.Data.Count >= 5) && (e.Data[0] == 0) && (e.Data[3] == 0) && (e.Data[4] == 1))
                                {
                                    performSetPassword = true;
                                }

                                // The profile reads are queued whether or not the password
                                // commands are added in front of them.
                                Ntag5SecurityRead(performSetPassword);
                                SetStatusLabel("Reading profiles...", true, false);
                                break;
                            }
                        case "GET_RANDOM":
                            {
                                // With three or more bytes, bytes 1 and 2 are kept. The answer
                                // {0x00, 0xAB, 0xCD} stores {0xAB, 0xCD} for the password commands
                                // queued after it.
                                if (e.Data.Count >= 3)
                                {
                                    m_RndBytes = e.Data.GetRange(1,2).ToArray();
                                }
                                break;
                            }
                        //this is the cmd to set Password Area 1 for Read 
                        case "SET_PASSWORD_AREA1read":
                            {
                                    // A successful answer has byte 0 equal to 0. It marks the
                                    // selection as password secured, which later makes the write
                                    // run repeat GET_RANDOM and both password commands before
                                    // writing.
                                    if (e.Data != null && e.Data.Count > 0 && e.Data[0] == 0)
                                    {
                                        if (m_ProfileSelection == null)
                                        {
                                            m_ProfileSelection = new HelperTELID.ProfileSelection();
                                        }
                                        m_ProfileSelection.Set_PasswordSecured();
                                    }
                                    break;
                            }
                        case "READ_MSSUID":
                            {
                                // Only answers longer than four bytes with byte 0 equal to 0 are
                                // used. The four address reads each add their bytes after the
                                // first one, and the UID text is shown once the selection object
                                // can build it.
                                if (e.Data != null && e.Data.Count > 4 && e.Data[0] == 0)
                                {
                                    if (m_ProfileSelection == null)
                                    {
                                        m_ProfileSelection = new HelperTELID.ProfileSelection();
                                    }
                                    m_ProfileSelection.AddMssUidBytes(e.Data.GetRange(1, e.Data.Count - 1).ToArray());

                                    string uid = m_ProfileSelection.MssUid;
                                    if(uid != null)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            textBlock_Uid.Text = uid;
                                        });
                                    }
                                }
                                break;
                            }
                        case "READ_PROFILE_SELECTION":
                            {
                                // The selection block at address 256 either adds to an existing
                                // object, when a password answer or UID read created one first, or
                                // creates the object from these bytes.
                                if (e.Data != null && e.Data.Count > 4 && e.Data[0] == 0)
                                {
                                    if (m_ProfileSelection != null)
                                    {
                                        m_ProfileSelection.AddProfileSelectionBytes(e.Data.GetRange(1, e.Data.Count - 1).ToArray());
                                    }
                                    else
                                    {
                                        m_ProfileSelection = new HelperTELID.ProfileSelection(e.Data.GetRange(1, e.Data.Count - 1).ToArray());
                                    }
                                }
                                break;
                            }
                        case "READ_PROFILE_NAMES":
                            {
                                // Name bytes are added only when a selection object already
                                // exists; otherwise the answer is dropped.
                                if (e.Data != null && e.Data.Count > 4 && e.Data[0] == 0 && m_ProfileSelection != null)
                                {
                                    m_ProfileSelection.AddProfileNamesBytes(e.Data.GetRange(1, e.Data.Count - 1).ToArray());
                                }
                                break;
                            }
                        case "READ_PROFILE_DATA":
                            {
                                if (e.Data != null && e.Data.Count > 4 && e.Data[0] == 0)
                                {
                                    if (m_ProfileSelection != null)
                                    {
                                        // Each of the profile data reads adds its bytes. The
                                        // load-data bar then shows BytesRead against TotalToRead
                                        // as reported by the selection object.
                                        m_ProfileSelection.AddProfileDataBytes(e.Data.GetRange(1, e.Data.Count - 1).ToArray());

                                        SetLoadDataProgressBarValue(m_ProfileSelection.BytesRead, m_ProfileSelection.TotalToRead);
                                    }
                                }
                                break;
                            }
                        case "READ_PROFILES_COMPLETE":
                            {
                                    // READ_PROFILES_COMPLETE is a name-only command queued last.
                                    // Its result means every profile read before it has been
                                    // handled, so the dialog can open.
                                    SetStatusLabel("Profile Info read...", false, false);
                                    ProfileInfoReadCompleted();
                                break;
                            }
                        //--------- Cases for the Write -----------
                        case "Search NTAG5 to write":
                            {
                                // Depends on m_ProfileSelection having been rebuilt by
                                // ProfileInfoReadCompleted. The password flag, selected mode and
                                // profile index all come from it, and mode and index are cut down
                                // to one byte each.
                                Ntag5FoundToWrite(e.Data.ToArray(), m_ProfileSelection.IsPasswordSecured, (byte)m_ProfileSelection.SelectedMode, (byte)m_ProfileSelection.SelectedProfileIndex);
                                SetStatusLabel("Configuring...", true, false);
                                break;
                            }
                        case "WRITE_PROFILE_SELECTION":
                            {
                                // A byte 1 that is not zero in an otherwise successful answer
                                // counts as a failed write. The status shows the error, the
                                // buttons return and the remaining queued commands are cancelled.
                                if (e.Data != null && e.Data.Count > 1 && e.Data[1] != 0)
                                {
                                    //Write error
                                    SetStatusLabel("Configuring... ERROR", false, true);
                                    SetStartButtonsEnabled(true);
                                    this.m_IntControl.CancelOperation();
                                }
                                break;
                            }
                        case "WRITE_PROFILE_COMPLETED":
                            {
                                    // WRITE_PROFILE_COMPLETED is queued last in the write list.
                                    // Its result means every write step before it went through.
                                    SetStatusLabel("Profile configured...", false, false);
                                    SetStartButtonsEnabled(true);
                                break;
                            }
                        case "Check data available":
                            {
                                // With four or more bytes, byte 1 must have bits 0, 1 and 5 set
                                // and bit 2 clear. For example, 0x23 and 0x63 count as ready,
                                // while 0x27 and 0x21 do not.
                                if (e.Data.Count >= 4)
                                {
                                    if ((e.Data[1] & 0x27) == 0x23)
                                    {
                                        m_DataNotReadyErrorCounter = 0;
                                        // A ready answer after the descriptor block marks the data
                                        // phase as started, which turns on the waiting status and
                                        // the stall limit below.
                                        if ((m_ProfileParamBlockReceived == true) && (m_FirstDataBlockReceived == false))
                                        {
                                            m_FirstDataBlockReceived = true;
                                        }

                                        // StartReadingSram queues two SRAM reads, the
                                        // block-processing step and another availability check.
                                        // This keeps the poll-and-read cycle going while data is
                                        // ready.
                                        StartReadingSram();
                                    }
                                    else
                                    {
                                        // Answers that are not ready only raise the counter here;
                                        // answers shorter than four bytes leave it unchanged but
                                        // still reach the limit checks below.
                                        m_DataNotReadyErrorCounter++;
                                        if (m_FirstDataBlockReceived == true)
                                        {
                                            SetStatusLabel("(Waiting data)", true, false);
                                        }
                                    }
                                }

                                if (m_ProfileParamBlockReceived == true)
                                {
                                    // After the descriptor block, more than 30 misses in a row
                                    // once data has started ends the run with an error status and
                                    // queues the closing commands.
                                    if ((m_FirstDataBlockReceived == true) && (m_DataNotReadyErrorCounter > NumMaxDataNotAvailable))
                                    {
                                        SetStatusLabel("<Data Block not received>", false, true);
                                        SetStartButtonsEnabled(true);
                                        CancelCommunication();
                                    }
                                }
                                else
                                {
                                    // Before any descriptor block, too many misses restart the
                                    // search: the antenna-off command, a 500 ms wait and a new
                                    // search. The search result then calls Ntag5Found, which
                                    // resets all read state.
                                    if (m_DataNotReadyErrorCounter > NumMaxDataNotAvailable)
                                    {
                                        List<Command> newList = new List<Command> {
                                            new Command("TURN OFF ANTENNA", iID3000Pro.CMDs.Reader_ReadReaderID(m_IntControl.IsBTDevice)),
                                            new Command("WAIT", new CommandInfo.FixedWaitTime(500)),
                                            new Command("Search for NTAG5",
                                                m_IntControl.get3000Command(0x20, (byte[])null),
                                                (CommandInfo.BaseWait)null,
                                                new CommandInfo.ErrorHandling(false, false, false)) };
                                        m_IntControl.StartSendingCommands(newList);

                                        // Resetting here keeps the restart from being queued again
                                        // on every later miss while the new search is running.
                                        m_DataNotReadyErrorCounter = 0;
                                    }
                                }
                                break;
                            }
                        case "Read SRAM":
                            {
                                // The first byte of each SRAM answer is left out; the rest is
                                // added to the block being assembled.
                                m_SramData.AddRange(e.Data.GetRange(1, e.Data.Count - 1).ToArray());

                                if (m_ProfileParamBlockReceived == true)
                                {
                                    // The total comes from the 32 descriptor bytes at offset 4,
                                    // plus the 256 bytes skipped later. If the helper returns
                                    // 1024, then with 600 stored and 64 buffered bytes the bar
                                    // shows 664 of 1280, or 51%.
                                    int total = HelperTELID.ProfileParameters.GetTotalNumOfBytesToRead(m_ReadBytes.GetRange(1 + 3, 32).ToArray());
                                    total += 256;
                                    SetStatusLabel("Reading Data...", true, false);
                                    SetLoadDataProgressBarValue(m_ReadBytes.Count + m_SramData.Count, total);
                                }
                                break;
                            }
                        case "Data Block read":
                            {
                                // Data Block
                                if (m_SramData[0] == 0x00)
                                {
                                    // Bit 0 of byte 1 marks the first data block of a run. For any
                                    // other block, byte 3 must be exactly one more than the last
                                    // accepted sequence number (255 is followed by 0), otherwise the
                                    // block is dropped so that a repeated or skipped read does not
                                    // duplicate data.
                                    if ((m_SramData[1] & 0x01) == 0)
                                    {
                                        // On a sequence mismatch, the return leaves the whole
                                        // handler, so the block is neither stored nor counted and
                                        // the progress does not move.
                                        if (m_SramData[3] != (byte)(m_LastBlockReceived + 1))
                                        {
                                            // Missed a packet, do not duplicate data
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // A block flagged as first is accepted whatever its
                                        // sequence number, and starts a new sequence.
                                        m_FirstDataBlockReceived = true;
                                    }

                                    // The block's number is stored before its bytes are added, so
                                    // the next block is checked against this one.
                                    m_LastBlockReceived = m_SramData[3];
                                    m_ReadBytes.AddRange(m_SramData.ToArray());

                                    // Bit 1 of byte 1 marks the last block. Reaching it ends the
                                    // run at once and parses everything collected so far.
                                    if ( (m_SramData[1] & 0x02) != 0)
                                    {
                                        // last data block
                                        CancelCommunication();
                                        SetStatusLabel("Completed", false, false);
                                        DataReadCompleted();
                                        SetLoadDataProgressBarValue(100, 100);
                                    }
                                    else if (m_ProfileParamBlockReceived)
                                    {
                                        // Without the last-block flag, the run also ends once the
                                        // stored byte count reaches the descriptor total plus 256.
                                        // For example, with a total of 1280, the block that takes
                                        // the count to 1280 or more finishes the read.
                                        int total = HelperTELID.ProfileParameters.GetTotalNumOfBytesToRead(m_ReadBytes.GetRange(1 + 3, 32).ToArray());
                                        total += 256;
                                        SetStatusLabel("Reading Data...", true, false);
                                        SetLoadDataProgressBarValue(m_ReadBytes.Count, total);

                                        if (m_ReadBytes.Count >= total)
                                        {
                                            CancelCommunication();
                                            DataReadCompleted();
                                        }
                                    }
                                }
                                else if (m_SramData[0] == 0xF0) // Parameter Descriptor Block
                                {
                                    // The descriptor block is stored as the first entry of
                                    // m_ReadBytes. The progress totals and the parameter parse
                                    // below read from offset 4 of this list.
                                    m_ReadBytes.AddRange(m_SramData.ToArray());
                                    m_ProfileParamBlockReceived = true;

                                    // Parses the same 32 bytes used for the totals, to get the
                                    // profile name, mode, range, axes, counts, rate and duration
                                    // shown below.
                                    HelperTELID.ProfileParameters prof = new HelperTELID.ProfileParameters(m_ReadBytes.GetRange(1 + 3, 32).ToArray());

                                    // read umsUid
                                    string mssUid = "";
                                    try
                                    {
                                        // Takes 16 bytes from offset 52 as ASCII. They are kept
                                        // only if they begin with the fixed prefix literal. A
                                        // short list or failed conversion leaves the text empty,
                                        // so the UID shown from the search stays.
                                        mssUid = ASCII.FromByteArray(m_ReadBytes.GetRange(52, 16).ToArray());
                                        if (!mssUid.StartsWith("25SQCMICS"))
                                        {
                                            mssUid = "";
                                        }
                                    }
                                    catch { }

                                    // The measurement duration in milliseconds starts the wait bar
                                    // animation. NaN and infinite durations are ignored by
                                    // StartMeasureProgressBarStoryboard.
                                    double duration = prof.GetMeasurementDuration_ms();
                                    StartMeasureProgressBarStoryboard(duration);

                                    this.Dispatcher.Invoke(() =>
                                    {
                                        if(string.IsNullOrEmpty(mssUid) == false)
                                        {
                                            textBlock_Uid.Text = mssUid;
                                        }
                                        
                                        if (border_Uid.Visibility != System.Windows.Visibility.Visible)
                                        {
                                            border_Uid.Visibility = System.Windows.Visibility.Visible;
                                        }
                                        textBlock_Range.Text = string.Format("±{0}g",prof.Range_g);
                                        textBlock_MeasMode.Text = "Mode: ";
                                        // Mode bytes 0 to 3 each get a name. Any other value
                                        // leaves the text as just "Mode: ".
                                        switch (prof.ModeByte)
                                        {
                                            case 0:
                                                textBlock_MeasMode.Text += "Individual";
                                                break;
                                            case 1:
                                                textBlock_MeasMode.Text += "Transient";
                                                break;
                                            case 2:
                                                textBlock_MeasMode.Text += "FFT";
                                                break;
                                            case 3:
                                                textBlock_MeasMode.Text += "Rot. speed";
                                                break;
                                        }
                                        textBlock_ProfileName.Text = "Profile: " + prof.ProfileName.Trim();
                                        // The checks run in order and later ones overwrite earlier
                                        // ones. With several axes present but not all five, R and
                                        // T both present wins over X, Y and Z. With one axis, the
                                        // last present axis in X, Y, Z, R, T order wins.
                                        if (prof.AxisCount > 1)
                                        {
                                            if (prof.MeasureAxisX && prof.MeasureAxisY && prof.MeasureAxisZ && prof.MeasureAxisR && prof.MeasureAxisT)
                                            {
                                                textBlock_Axis.Text = "X, Y, Z, R & T Axis";
                                            }
                                            else
                                            {
                                                if (prof.MeasureAxisX && prof.MeasureAxisY && prof.MeasureAxisZ)
                                                {
                                                    textBlock_Axis.Text = "X, Y & Z Axis";
                                                }
                                                if (prof.MeasureAxisR && prof.MeasureAxisT)
                                                {
                                                    textBlock_Axis.Text = "R & T Axis";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (prof.MeasureAxisX)
                                            {
                                                textBlock_Axis.Text = "X Axis";
                                            }
                                            if (prof.MeasureAxisY)
                                            {
                                                textBlock_Axis.Text = "Y Axis";
                                            }
                                            if (prof.MeasureAxisZ)
                                            {
                                                textBlock_Axis.Text = "Z Axis";
                                            }
                                            if (prof.MeasureAxisR)
                                            {
                                                textBlock_Axis.Text = "R Axis";
                                            }
                                            if (prof.MeasureAxisT)
                                            {
                                                textBlock_Axis.Text = "T Axis";
                                            }
                                        }
                                        textBlock_NumMeas.Text = string.Format("{0} Measurements",prof.NumMeasurementPerAxis);
                                        textBlock_SampleRate.Text = string.Format("{0} Hz",prof.SampleRate_Hz);
                                    });
                                }
                                break;
                            }
                        default:
                            break;
                    } // switch
                } // e.Result == 0
                else //Answered error
                {
                    switch (e.Result)
                    {
                        // Result 0x24 during polling or SRAM reads ends the run and parses
                        // whatever has been collected so far. The empty error status may be
                        // replaced by DataReadCompleted's own status.
                        case 0x24:
                            {
                                switch (e.OperationName)
                                {
                                    case "Check data available":
                                    case "Read SRAM":
                                        {
                                            SetStatusLabel("", false, true);
                                            CancelCommunication();
                                            DataReadCompleted();
                                            break;
                                        }
                                } // switch
                                break;
                            }
                        // Result 0xFF on the profile write shows the error and re-enables the
                        // buttons. Unlike the non-zero byte 1 case, no cancel is sent here.
                        case 0xFF:
                            {
                                switch (e.OperationName)
                                {
                                    case "WRITE_PROFILE_SELECTION":
                                        {
                                            SetStatusLabel("Configuring... ERROR", false, true);
                                            SetStartButtonsEnabled(true);
                                            break;
                                        }
                                } // switch
                                break;
                            }
                    }

                }
            }
            catch (Exception _ex)
            {
                Tracer.WriteLine(_ex.ToString());
                Tracer.WriteLine(_ex.Message);
            }
        }

        /// <summary>
        /// Resets the read buffers and flags for a fresh tag, then starts the availability polling
        /// that drives the rest of the read.
        /// </summary>
        private void Ntag5Found()
        {
            if(m_ReadBytes != null)
            {
                m_ReadBytes.Clear();
            }
            else
            {
                m_ReadBytes = new List<byte>();
            }

            m_DataNotReadyErrorCounter = 0;
            m_ProfileParamBlockReceived = false;
            m_FirstDataBlockReceived = false;

            // Check data Available
            m_IntControl.StartSendingCommands(GetCheckDataAvailableCmd());
        }

        /// <summary>
        /// The block buffer is cleared so each block is assembled only from its own SRAM answers
        /// before the "Data Block read" step looks at it.
        /// </summary>
        private void StartReadingSram()
        {           
            if (m_SramData != null)
            {
                m_SramData.Clear();
            }
            else
            {
                m_SramData = new List<byte>();
            }

            List<Command> cmds = new List<Command>();
            // The byte index goes 0, then 32; the next value, 64, fails the bound, so exactly two
            // read commands are queued per block, each with 31 as its final parameter.
            for (byte index = 0; index < 63; index += 32)
            {
                cmds.Add(new Command("Read SRAM",
                m_IntControl.get3000Command(0x7D, new byte[] { 0x02, 0x01, 0x01, 0x01,
                    0x00, 40, 0x00, 0x00, 0x02, 0xD2, 0x04, index, 31 })));
            }
            // A command with only a name; its result is where the assembled block is checked and
            // stored, after both reads.
            cmds.Add(new Command("Data Block read"));
            // Adding another availability check keeps polling going after every block without any
            // extra call from the handlers.
            cmds.AddRange(GetCheckDataAvailableCmd());

            m_IntControl.StartSendingCommands(cmds);
        }

        /// <summary>
        /// Builds a one-command list so it can be passed straight to StartSendingCommands or added
        /// to a longer list.
        /// </summary>
        private List<Command> GetCheckDataAvailableCmd()
        {
            List<Command> cmdList = new List<Command>();

            cmdList.Add(new Command("Check data available",
            m_IntControl.get3000Command(0x7D, new byte[]
            {
                0x02, 0x01, 0x01, 0x01,
                0x00, 0x0A, 0x00, 0x00,
                0x02, 0xC0, 0x04, 0xA0, 0x00,
            }),
            (CommandInfo.BaseWait)null,
            new CommandInfo.ErrorHandling(false, false, false)));

            return cmdList;
        }


        /// <summary>
        /// Resets the same read state as Ntag5Found, then selects the tag by UID and queries its
        /// security state instead of polling for data.
        /// </summary>
        private void Ntag5FoundToConfigure(byte[] _uidBytes)
        {
            if (m_ReadBytes != null)
            {
                m_ReadBytes.Clear();
            }
            else
            {
                m_ReadBytes = new List<byte>();
            }

            m_DataNotReadyErrorCounter = 0;
            m_ProfileParamBlockReceived = false;
            m_FirstDataBlockReceived = false;

            m_IntControl.StartSendingCommands(GetCheckProtectionStatusCmd(_uidBytes));
        }



        private void Ntag5SecurityRead(bool _performSetPassword)
        {
            List<Command> cmdList = new List<Command>();

            // When set, GET_RANDOM goes first, so its stored bytes are available when the pre-send
            // hook replaces the 0xFF placeholders in the two password commands that follow.
            if (_performSetPassword == true)
            {
               
                cmdList.Add(new Command("GET_RANDOM",
                    m_IntControl.get3000Command(0x7D,
                        new byte[] {
                            0x02, 0x01, 0x01, 0x01,
                                0x00, 0x0A, 0x00, 0x00,
                                0x12, 0xB2, 0x04 }
                        )));

                cmdList.Add(new Command("SET_PASSWORD_AREA1read", m_IntControl.get3000Command(0x7D,
                    new byte[] {
                        0x02, 0x01, 0x01, 0x01,
                            0x00, 0x0A, 0x00, 0x00,
                            0x12, 0xB3, 0x04,
                            0x40,
                            0xFF, 0xFF, 0xFF, 0xFF
                    }
                    )));
                cmdList.Add(new Command("SET_PASSWORD_AREA1write", m_IntControl.get3000Command(0x7D,
                    new byte[] {
                        0x02, 0x01, 0x01, 0x01,
                            0x00, 0x0A, 0x00, 0x00,
                            0x12, 0xB3, 0x04,
                            0x80,
                            0xFF, 0xFF, 0xFF ,0xFF
                    }
                    )));
            }

            // Four single-address reads at 490, 491, 492 and 493. BitConverter writes the int
            // least significant byte first on the usual little-endian platforms, so 490 (0x01EA)
            // is sent as 0xEA, 0x01.
            int strtAddress = 490;
            byte[] add = BitConverter.GetBytes(strtAddress);
            for (int numBlocks = 0; numBlocks < 4; numBlocks++)
            {
                add = BitConverter.GetBytes(strtAddress);
                cmdList.Add(new Command("READ_MSSUID",
                m_IntControl.get3000Command(0x7D,
                    new byte[] {
                        0x02, 0x01, 0x01, 0x01,
                        0x00, 0x0A, 0x00, 0x00,
                        0x12, 0x30,
                        add[0], add[1] //start address (LSB..MSB)
                    }
                    )));
                strtAddress += 1;
            }
            // Address 256 gives 0x00, 0x01 as the two address bytes; its answer goes to the
            // READ_PROFILE_SELECTION handler.
            strtAddress = 256; //Address that stores Profile Selection
            add = BitConverter.GetBytes(strtAddress);
            cmdList.Add(new Command("READ_PROFILE_SELECTION",
                m_IntControl.get3000Command(0x7D,
                    new byte[] {
                        0x02, 0x01, 0x01, 0x01,
                        0x00, 0x0A, 0x00, 0x00,
                        0x12, 0x30,
                        add[0], add[1] //start address (LSB..MSB)
                    }
                    )));
            
            strtAddress = 256; //256 Address that stores Profile Selection first block
            strtAddress += 1; // + 1 Profile Name
            // Addresses 257 through 304 inclusive, which makes 48 profile data reads; each answer
            // feeds the load-data progress.
            for (; strtAddress <= 304; strtAddress++)
            {
                add = BitConverter.GetBytes(strtAddress);
                cmdList.Add(new Command("READ_PROFILE_DATA",
                           m_IntControl.get3000Command(0x7D,
                               new byte[] {
                                   0x02, 0x01, 0x01, 0x01,
                                   0x00, 0x0A, 0x00, 0x00,
                                   0x12, 0x30,
                                   add[0], add[1] //start address (LSB..MSB)
                               }
                               )));
            }

            //Turn Off Antenna
            cmdList.Add(new Command("Turn off Antenna", iID3000Pro.CMDs.Reader_ReadReaderID(m_IntControl.IsBTDevice)));            

            // Name-only command whose result tells the handler that every read above has been
            // handled, which opens the profile dialog.
            cmdList.Add(new Command("READ_PROFILES_COMPLETE"));

            m_IntControl.StartSendingCommands(cmdList);
        }

        /// <summary>
        /// Writes the chosen mode and profile to the tag found by the write search. It needs at
        /// least eight UID bytes; a shorter array throws, and the result handler's catch only
        /// traces it.
        /// </summary>
        private void Ntag5FoundToWrite(byte[] _uidBytes, bool _isPasswordSecured, byte _selectedModeIndex, byte _selectedProfileIndex)
        {
            if (m_IntControl != null)
            {
                List<Command> cmdList = new List<Command>();

                //Select Command
                cmdList.Add(new Command("SELECT",
                    m_IntControl.get3000Command(0x7D, new byte[] {
                                0x02, 0x01, 0x01, 0x01, 0x00, 0x0A, 0x00, 0x00,
                                0x22, 0x25, _uidBytes[0], _uidBytes[1], _uidBytes[2], _uidBytes[3], _uidBytes[4], _uidBytes[5], _uidBytes[6], _uidBytes[7]})));

                //Used if protection is set
                if (_isPasswordSecured == true)
                {                    
                    // Repeats the random and password steps for protected tags, in the same order
                    // as the read run, so the pre-send hook can fill in the key before writing.
                    cmdList.Add(new Command("GET_RANDOM",
                        m_IntControl.get3000Command(0x7D,
                            new byte[] {
                                0x02, 0x01, 0x01, 0x01,
                                    0x00, 0x0A, 0x00, 0x00,
                                    0x12, 0xB2, 0x04 }
                            )));

                    cmdList.Add(new Command("SET_PASSWORD_AREA1read", m_IntControl.get3000Command(0x7D,
                        new byte[] {
                        0x02, 0x01, 0x01, 0x01,
                                0x00, 0x0A, 0x00, 0x00,
                                0x12, 0xB3, 0x04,
                                0x40,
                                0xFF, 0xFF, 0xFF, 0xFF
                        }
                        )));
                    cmdList.Add(new Command("SET_PASSWORD_AREA1write", m_IntControl.get3000Command(0x7D, 
                        new byte[] {
                        0x02, 0x01, 0x01, 0x01,
                                0x00, 0x0A, 0x00, 0x00,
                                0x12, 0xB3, 0x04,
                                0x80,
                                0xFF, 0xFF, 0xFF ,0xFF
                        }
                        )));
                }

                // Set Profile Selection Command
                byte[] add = BitConverter.GetBytes(256);
                // Writes a four-byte block at address 256: two zero bytes, the mode index and the
                // profile index. This is the same layout ProfileInfoReadCompleted uses to build
                // its new selection object.
                cmdList.Add(new Command("WRITE_PROFILE_SELECTION",
                    m_IntControl.get3000Command(0x7D,
                        new byte[] {
                    0x02, 0x01, 0x01, 0x01
                    , 0x00, 0x0A, 0x00, 0x00, 0x12, 0x31
                    //Command Address (256 + 0)
                    , add[0], add[1]
                    //Block 0 data: 0x00 + 0x00 + Selected mode + Selected Profile
                    , 0x00, 0x00, _selectedModeIndex, _selectedProfileIndex
                        })));

                //Turn Off Antenna
                cmdList.Add(new Command("Turn off Antenna", iID3000Pro.CMDs.Reader_ReadReaderID(m_IntControl.IsBTDevice)));   

                // Name-only command that marks the end of the write list; its result shows the
                // configured status.
                cmdList.Add(new Command("WRITE_PROFILE_COMPLETED"));

                m_IntControl.StartSendingCommands(cmdList);
            }
        }

        /// <summary>
        /// Selects the tag by its eight-byte UID and then queries its protection state. The query
        /// answer decides in the result handler whether password commands are queued.
        /// </summary>
        private List<Command> GetCheckProtectionStatusCmd(byte[] _uidBytes)
        {
            List<Command> cmdList = new List<Command>();


            // Select Tag            
            cmdList.Add(new Command("SELECT",
                m_IntControl.get3000Command(0x7D, new byte[] {
                0x02, 0x01, 0x01, 0x01, 0x00, 0x0A, 0x00, 0x00,
                0x22, 0x25, _uidBytes[0], _uidBytes[1], _uidBytes[2], _uidBytes[3], _uidBytes[4], _uidBytes[5], _uidBytes[6], _uidBytes[7]})));

            
            cmdList.Add(new Command("Check NTAG5 security", m_IntControl.get3000Command(0x7D, new byte[] {
                                0x02, 0x01, 0x01, 0x01, 0x00, 0x0A, 0x00, 0x00, 0x12, 0xC0, 0x04,
                                0x3F, 0x00
                                })));
            return cmdList;
        }

        /// <summary>
        /// Ends any flow: it queues the command built by Reader_ReadReaderID under the antenna-off
        /// name, followed by a name-only FINISHED entry.
        /// </summary>
        private void CancelCommunication()
        {
            List<Command> newList = new List<Command>
            {
                new Command("Turn off Antenna", iID3000Pro.CMDs.Reader_ReadReaderID(m_IntControl.IsBTDevice)),
                new Command("FINISHED")
            };

            //Send List
            m_IntControl.StartSendingCommands(newList);
        }

        /// <summary>
        /// Parses the collected bytes into one measurement and fills the UI for whichever result
        /// type is present: single values, transient plots, an FFT plot or a rotation speed.
        /// Transient and FFT results are also logged. The start buttons are always re-enabled on
        /// the paths shown.
        /// </summary>
        private void DataReadCompleted()
        {
            try
            {
                // Everything after the first 256 stored bytes is parsed; this matches the 256
                // added to the progress total while reading.
                HelperTELID.MeasurementInfo mi = new HelperTELID.MeasurementInfo(m_ReadBytes.GetRange(256, m_ReadBytes.Count - 256).ToArray(), true);

                // Error in reader config?
                if (mi.Header.StatusByte != 0)
                {
                    // A non-zero status byte stops here with a config error message; no values are
                    // shown or logged.
                    Tracer.WriteLine(string.Format("Status Byte:0x{0:X2}", mi.Header.StatusByte));
                    this.Dispatcher.Invoke(() =>
                    {
                        SetStatusLabel("Config error!", false, true);
                        MessageBox.Show(this, "There seems to be a problem with the selected mode/profile");
                        SetStartButtonsEnabled(true);
                    });
                    return;
                }


                if (mi.AccMeasurement != null)
                {
                    // Every axis list empty means there is nothing to show, so only the buttons
                    // are re-enabled.
                    if (mi.AccMeasurement.ValuesAxisX_Point.Count == 0 &&
                        mi.AccMeasurement.ValuesAxisY_Point.Count == 0 &&
                        mi.AccMeasurement.ValuesAxisZ_Point.Count == 0 &&
                        mi.AccMeasurement.ValuesAxisR_Point.Count == 0 &&
                        mi.AccMeasurement.ValuesAxisT_Point.Count == 0)
                    {
                        SetStartButtonsEnabled(true);
                        return;
                    }

                    // When no axis has two or more points, one rounded value per axis is shown as
                    // text instead of a plot, and no transient log is written.
                    if (mi.AccMeasurement.ValuesAxisX_Point.Count < 2 &&
                        mi.AccMeasurement.ValuesAxisY_Point.Count < 2 &&
                        mi.AccMeasurement.ValuesAxisZ_Point.Count < 2 &&
                        mi.AccMeasurement.ValuesAxisR_Point.Count < 2 &&
                        mi.AccMeasurement.ValuesAxisT_Point.Count < 2)
                    {
                        // Example: X 12.4, Y -3.6 and Z 1000.2 give "[x,y,z] = {12, -4, 1000} mg".
                        // The trailing comma and the trailing comma-space are removed before the
                        // closing text.
                        string measTextXYZ_Axis = "[";
                        string measTextXYZ_Values = "{";
                        if (mi.AccMeasurement.ValuesAxisX_Point.Count > 0)
                        {
                            measTextXYZ_Axis += "x,";
                            measTextXYZ_Values += string.Format("{0}, ", Math.Round(mi.AccMeasurement.ValuesAxisX_Point[0].ValueY, 0));
                        }
                        if (mi.AccMeasurement.ValuesAxisY_Point.Count > 0)
                        {
                            measTextXYZ_Axis += "y,";
                            measTextXYZ_Values += string.Format("{0}, ", Math.Round(mi.AccMeasurement.ValuesAxisY_Point[0].ValueY, 0));
                        }
                        if (mi.AccMeasurement.ValuesAxisZ_Point.Count > 0)
                        {
                            measTextXYZ_Axis += "z,";
                            measTextXYZ_Values += string.Format("{0}, ", Math.Round(mi.AccMeasurement.ValuesAxisZ_Point[0].ValueY, 0));
                        }
                        if(measTextXYZ_Axis.EndsWith(","))
                        {
                            measTextXYZ_Axis = measTextXYZ_Axis.Substring(0, measTextXYZ_Axis.Length - 1);
                        }
                        measTextXYZ_Axis += "] = ";

                        if (measTextXYZ_Values.EndsWith(", "))
                        {
                            measTextXYZ_Values = measTextXYZ_Values.Substring(0, measTextXYZ_Values.Length - 2);
                        }
                        measTextXYZ_Values += "} mg";

                        // R and T values go to the second text line, and are separated by a comma
                        // only when both are present.
                        string measTextRT = "";
                        if (mi.AccMeasurement.ValuesAxisR_Point.Count > 0)
                        {
                            measTextRT += string.Format("r = {0}mg", Math.Round(mi.AccMeasurement.ValuesAxisR_Point[0].ValueY, 0));
                        }
                        if (mi.AccMeasurement.ValuesAxisT_Point.Count > 0)
                        {
                            if (string.IsNullOrEmpty(measTextRT) == false)
                            {
                                measTextRT += ", ";
                            }
                            measTextRT += string.Format("t = {0}mg", Math.Round(mi.AccMeasurement.ValuesAxisT_Point[0].ValueY, 0));
                        }

                        SetStartButtonsEnabled(true);

                        this.Dispatcher.Invoke(() =>
                        {
                            textBlock_MeasValue1.Text = measTextXYZ_Axis + measTextXYZ_Values;
                            textBlock_MeasValue1.Visibility = Visibility.Visible;
                            if (string.IsNullOrEmpty(measTextRT) == false)
                            {
                                // The text is appended, which relies on ClearControls having
                                // emptied this block before the run.
                                textBlock_MeasValue2.Text += measTextRT;
                                textBlock_MeasValue2.Visibility = Visibility.Visible;
                            }
                            viewBoxTextMeasurement.Visibility = Visibility.Visible;

                            if (border_Uid.Visibility != System.Windows.Visibility.Visible)
                            {
                                border_Uid.Visibility = System.Windows.Visibility.Visible;
                            }
                            textBlock_Range.Text = string.Format("±{0}g", mi.MeasParam.Range_g);
                            if (mi.MeasParam.AxisCount > 1)
                            {
                                if (mi.MeasParam.IsAxisPresent_X && mi.MeasParam.IsAxisPresent_Y && mi.MeasParam.IsAxisPresent_Z && mi.MeasParam.IsAxisPresent_R && mi.MeasParam.IsAxisPresent_T)
                                {
                                    textBlock_Axis.Text = "X, Y, Z, R & T Axis";
                                }
                                else
                                {
                                    if (mi.MeasParam.IsAxisPresent_X && mi.MeasParam.IsAxisPresent_Y && mi.MeasParam.IsAxisPresent_Z)
                                    {
                                        textBlock_Axis.Text = "X, Y & Z Axis";
                                    }
                                    if (mi.MeasParam.IsAxisPresent_R && mi.MeasParam.IsAxisPresent_T)
                                    {
                                        textBlock_Axis.Text = "R & T Axis";
                                    }
                                }
                            }
                            else
                            {
                                if (mi.MeasParam.IsAxisPresent_X)
                                {
                                    textBlock_Axis.Text = "X Axis";
                                }
                                if (mi.MeasParam.IsAxisPresent_Y)
                                {
                                    textBlock_Axis.Text = "Y Axis";
                                }
                                if (mi.MeasParam.IsAxisPresent_Z)
                                {
                                    textBlock_Axis.Text = "Z Axis";
                                }
                                if (mi.MeasParam.IsAxisPresent_R)
                                {
                                    textBlock_Axis.Text = "R Axis";
                                }
                                if (mi.MeasParam.IsAxisPresent_T)
                                {
                                    textBlock_Axis.Text = "T Axis";
                                }
                            }
                            textBlock_NumMeas.Text = string.Format("{0} Measurements", mi.Header.NumMeasurementsPerAxis);
                            textBlock_SampleRate.Text = string.Format("{0} Hz", mi.RealSampleRate_Hz);
                            if (border_Temps.Visibility != System.Windows.Visibility.Visible)
                            {
                                border_Temps.Visibility = System.Windows.Visibility.Visible;
                            }
                            textBlock_TempStart.Text = string.Format("{0}°C", mi.ProcessInfo.TempStart);
                            textBlock_TempEnd.Text = string.Format("{0}°C", mi.ProcessInfo.TempEnd);
                            if (path_Arrow.Visibility != System.Windows.Visibility.Visible)
                            {
                                path_Arrow.Visibility = System.Windows.Visibility.Visible;
                            }

                            // The shift value is shown only when Platform.IsMSSComputer is true.
                            if (Platform.IsMSSComputer)
                            {
                                textBlock_Extra.Text = string.Format("Shift = {0}", mi.ProcessInfo.ShiftValue);
                            }
                        });
                        return;
                    }

                    string tbX = "";
                    string tbY = "";
                    string tbZ = "";
                    string tbR = "";
                    string tbT = "";

                    List<Point_XdatetimeYdouble> xValues = mi.AccMeasurement.ValuesAxisX_Point;
                    List<Point_XdatetimeYdouble> yValues = mi.AccMeasurement.ValuesAxisY_Point;
                    List<Point_XdatetimeYdouble> zValues = mi.AccMeasurement.ValuesAxisZ_Point;
                    List<Point_XdatetimeYdouble> rValues = mi.AccMeasurement.ValuesAxisR_Point;
                    List<Point_XdatetimeYdouble> tValues = mi.AccMeasurement.ValuesAxisT_Point;

                    List<string> lst_time = new List<string>();
                    List<string> lst_x = new List<string>();
                    List<string> lst_y = new List<string>();
                    List<string> lst_z = new List<string>();
                    List<string> lst_r = new List<string>();
                    List<string> lst_t = new List<string>();

                    double min = double.MaxValue;
                    double max = double.MinValue;

                    // The loop runs to the longest axis list, and each axis adds only while it
                    // still has a point at that index.
                    int numValues = Math.Max(mi.AccMeasurement.ValuesAxisX_Point.Count
                                                , Math.Max(Math.Max(mi.AccMeasurement.ValuesAxisY_Point.Count, mi.AccMeasurement.ValuesAxisZ_Point.Count)
                                                                        , Math.Max(mi.AccMeasurement.ValuesAxisR_Point.Count, mi.AccMeasurement.ValuesAxisT_Point.Count)));

                    // Both times start as default DateTime values. measStart is replaced while its
                    // year is before the current year, and measEnd keeps the latest sample time
                    // seen.
                    DateTime measStart = new DateTime();
                    DateTime measEnd = new DateTime();

                    for (int i = 0; i < numValues; i++)
                    {
                        // Only the first axis with a point at this index adds the time column
                        // entry and updates the start and end times. Later axes at the same index
                        // skip that part.
                        bool isTimeSet = false;

                        if (i < mi.AccMeasurement.ValuesAxisX_Point.Count)
                        {
                            if (isTimeSet == false)
                            {
                                lst_time.Add(string.Format("{0}", mi.AccMeasurement.ValuesAxisX_Point[i].GetTime_ms()));
                                isTimeSet = true;

                                if (measStart.Year < DateTime.Now.Year)
                                {
                                    measStart = mi.AccMeasurement.ValuesAxisX_Point[i].ValueX;
                                }
                                if (mi.AccMeasurement.ValuesAxisX_Point[i].ValueX > measEnd)
                                {
                                    measEnd = mi.AccMeasurement.ValuesAxisX_Point[i].ValueX;
                                }
                            }

                            // Each line shows the sample time as minutes, seconds, a literal comma
                            // and seven fraction digits, followed by the value.
                            tbX += string.Format("{0}:     {1}\n", mi.AccMeasurement.ValuesAxisX_Point[i].ValueX.ToString("mm:ss,fffffff"), mi.AccMeasurement.ValuesAxisX_Point[i].ValueY);
                            lst_x.Add(mi.AccMeasurement.ValuesAxisX_Point[i].ValueY.ToString());
                            // min and max cover all axes together, so the plot shows every curve
                            // on one shared Y range.
                            UpdateMinMax(mi.AccMeasurement.ValuesAxisX_Point[i].ValueY, ref min, ref max);
                        }
                        if (i < mi.AccMeasurement.ValuesAxisY_Point.Count)
                        {
                            if (isTimeSet == false)
                            {
                                lst_time.Add(string.Format("{0}", mi.AccMeasurement.ValuesAxisY_Point[i].GetTime_ms()));
                                isTimeSet = true;

                                if (measStart.Year < DateTime.Now.Year)
                                {
                                    measStart = mi.AccMeasurement.ValuesAxisY_Point[i].ValueX;
                                }
                                if (mi.AccMeasurement.ValuesAxisY_Point[i].ValueX > measEnd)
                                {
                                    measEnd = mi.AccMeasurement.ValuesAxisY_Point[i].ValueX;
                                }
                            }

                            tbY += string.Format("{0}:     {1}\n", mi.AccMeasurement.ValuesAxisY_Point[i].ValueX.ToString("mm:ss,fffffff"), mi.AccMeasurement.ValuesAxisY_Point[i].ValueY);
                            lst_y.Add(mi.AccMeasurement.ValuesAxisY_Point[i].ValueY.ToString());
                            UpdateMinMax(mi.AccMeasurement.ValuesAxisY_Point[i].ValueY, ref min, ref max);
                        }
                        if (i < mi.AccMeasurement.ValuesAxisZ_Point.Count)
                        {
                            if (isTimeSet == false)
                            {
                                lst_time.Add(string.Format("{0}", mi.AccMeasurement.ValuesAxisZ_Point[i].GetTime_ms()));
                                isTimeSet = true;

                                if (measStart.Year < DateTime.Now.Year)
                                {
                                    measStart = mi.AccMeasurement.ValuesAxisZ_Point[i].ValueX;
                                }
                                if (mi.AccMeasurement.ValuesAxisZ_Point[i].ValueX > measEnd)
                                {
                                    measEnd = mi.AccMeasurement.ValuesAxisZ_Point[i].ValueX;
                                }
                            }

                            tbZ += string.Format("{0}:     {1}\n", mi.AccMeasurement.ValuesAxisZ_Point[i].ValueX.ToString("mm:ss,fffffff"), mi.AccMeasurement.ValuesAxisZ_Point[i].ValueY);
                            lst_z.Add(mi.AccMeasurement.ValuesAxisZ_Point[i].ValueY.ToString());
                            UpdateMinMax(mi.AccMeasurement.ValuesAxisZ_Point[i].ValueY, ref min, ref max);
                        }
                        if (i < mi.AccMeasurement.ValuesAxisR_Point.Count)
                        {
                            if (isTimeSet == false)
                            {
                                lst_time.Add(string.Format("{0}", mi.AccMeasurement.ValuesAxisR_Point[i].GetTime_ms()));
                                isTimeSet = true;

                                if (measStart.Year < DateTime.Now.Year)
                                {
                                    measStart = mi.AccMeasurement.ValuesAxisR_Point[i].ValueX;
                                }
                                if (mi.AccMeasurement.ValuesAxisR_Point[i].ValueX > measEnd)
                                {
                                    measEnd = mi.AccMeasurement.ValuesAxisR_Point[i].ValueX;
                                }
                            }

                            tbR += string.Format("{0}:     {1}\n", mi.AccMeasurement.ValuesAxisR_Point[i].ValueX.ToString("mm:ss,fffffff"), mi.AccMeasurement.ValuesAxisR_Point[i].ValueY);
                            lst_r.Add(mi.AccMeasurement.ValuesAxisR_Point[i].ValueY.ToString());
                            UpdateMinMax(mi.AccMeasurement.ValuesAxisR_Point[i].ValueY, ref min, ref max);
                        }
                        if (i < mi.AccMeasurement.ValuesAxisT_Point.Count)
                        {
                            if (isTimeSet == false)
                            {
                                lst_time.Add(string.Format("{0}", mi.AccMeasurement.ValuesAxisT_Point[i].GetTime_ms()));
                                isTimeSet = true;

                                if (measStart.Year < DateTime.Now.Year)
                                {
                                    measStart = mi.AccMeasurement.ValuesAxisT_Point[i].ValueX;
                                }
                                if (mi.AccMeasurement.ValuesAxisT_Point[i].ValueX > measEnd)
                                {
                                    measEnd = mi.AccMeasurement.ValuesAxisT_Point[i].ValueX;
                                }
                            }

                            tbT += string.Format("{0}:     {1}\n", mi.AccMeasurement.ValuesAxisT_Point[i].ValueX.ToString("mm:ss,fffffff"), mi.AccMeasurement.ValuesAxisT_Point[i].ValueY);
                            lst_t.Add(mi.AccMeasurement.ValuesAxisT_Point[i].ValueY.ToString());
                            UpdateMinMax(mi.AccMeasurement.ValuesAxisT_Point[i].ValueY, ref min, ref max);
                        }
                    }

                    // A range below 100 is widened by 10 on each side until it reaches 100. For
                    // example, 990 to 1010 takes four steps and ends at 950 to 1050.
                    if ((max - min) < 100)
                    {
                        while ((max - min) < 100)
                        {
                            max += 10;
                            min -= 10;
                        }
                    }
                    else
                    {
                        // Wider ranges get 10% of the larger absolute end added on both sides. For
                        // example, -500 to 2000 gets a padding of 200 and becomes -700 to 2200.
                        double offset = Math.Abs(max) > Math.Abs(min) ? Math.Abs(max) * 0.10 : Math.Abs(min) * 0.10;
                        max = max + offset;
                        min = min - offset;
                    }

                    // Filled inside the dispatcher call from the UID text block, so the log gets
                    // whatever UID is shown after this run.
                    string telid = "";
                    this.Dispatcher.Invoke(() =>
                    {

                        if (string.IsNullOrEmpty(tbX) == false)
                        {
                            textBox_x.Text = tbX;
                            grid_Axis_x.Visibility = Visibility.Visible;
                        }
                        if (string.IsNullOrEmpty(tbY) == false)
                        {
                            textBox_y.Text = tbY;
                            grid_Axis_y.Visibility = Visibility.Visible;
                        }
                        if (string.IsNullOrEmpty(tbZ) == false)
                        {
                            textBox_z.Text = tbZ;
                            grid_Axis_z.Visibility = Visibility.Visible;
                        }
                        if (string.IsNullOrEmpty(tbR) == false)
                        {
                            textBox_r.Text = tbR;
                            grid_Axis_r.Visibility = Visibility.Visible;
                        }
                        if (string.IsNullOrEmpty(tbT) == false)
                        {
                            textBox_t.Text = tbT;
                            grid_Axis_t.Visibility = Visibility.Visible;
                        }

                        plotterTime.Visibility = Visibility.Visible;
                        plotterNumber.Visibility = Visibility.Hidden;

                        // Five line graphs are added, one per axis, each mapping its timestamp
                        // through dateAxis to a double. An axis without points still gets an empty
                        // graph.
                        EnumerableDataSource<Point_XdatetimeYdouble> graphXAxis_x = new EnumerableDataSource<Point_XdatetimeYdouble>(xValues);
                        graphXAxis_x.SetXMapping(x => dateAxis.ConvertToDouble(x.ValueX));
                        graphXAxis_x.SetYMapping(y => y.ValueY);
                        plotterTime.AddLineGraph(graphXAxis_x, System.Windows.Media.Colors.Green);

                        EnumerableDataSource<Point_XdatetimeYdouble> graphXAxis_y = new EnumerableDataSource<Point_XdatetimeYdouble>(yValues);
                        graphXAxis_y.SetXMapping(x => dateAxis.ConvertToDouble(x.ValueX));
                        graphXAxis_y.SetYMapping(y => y.ValueY);
                        plotterTime.AddLineGraph(graphXAxis_y, System.Windows.Media.Colors.Red);

                        EnumerableDataSource<Point_XdatetimeYdouble> graphXAxis_z = new EnumerableDataSource<Point_XdatetimeYdouble>(zValues);
                        graphXAxis_z.SetXMapping(x => dateAxis.ConvertToDouble(x.ValueX));
                        graphXAxis_z.SetYMapping(y => y.ValueY);
                        plotterTime.AddLineGraph(graphXAxis_z, System.Windows.Media.Colors.Blue);

                        EnumerableDataSource<Point_XdatetimeYdouble> graphXAxis_r = new EnumerableDataSource<Point_XdatetimeYdouble>(rValues);
                        graphXAxis_r.SetXMapping(x => dateAxis.ConvertToDouble(x.ValueX));
                        graphXAxis_r.SetYMapping(y => y.ValueY);
                        plotterTime.AddLineGraph(graphXAxis_r, System.Windows.Media.Colors.Purple);

                        EnumerableDataSource<Point_XdatetimeYdouble> graphXAxis_t = new EnumerableDataSource<Point_XdatetimeYdouble>(tValues);
                        graphXAxis_t.SetXMapping(x => dateAxis.ConvertToDouble(x.ValueX));
                        graphXAxis_t.SetYMapping(y => y.ValueY);
                        plotterTime.AddLineGraph(graphXAxis_t, System.Windows.Media.Colors.LightSeaGreen);

                        Tracer.WriteLine("Data mapped into graphic");

                        double xMin;
                        double xMax;

                        // The X range is padded by 1% of the sample count in sample intervals,
                        // with the count truncated. 250 samples add 2 intervals on each side,
                        // while fewer than 100 samples add none.
                        measStart = measStart.AddMilliseconds(mi.RealTimeBetweenSamples.TotalMilliseconds * (-(int)(numValues * 0.01)));
                        measEnd = measEnd.AddMilliseconds(mi.RealTimeBetweenSamples.TotalMilliseconds * ((int)(numValues * 0.01)));

                        xMin = dateAxis.ConvertToDouble(measStart);
                        xMax = dateAxis.ConvertToDouble(measEnd);

                        // The visible area is set explicitly from the padded times and the widened
                        // min and max, instead of being left to the plot.
                        plotterTime.Visible = new Rect
                        {
                            X = xMin,
                            Width = xMax - xMin,

                            Y = min,
                            Height = max - min
                        };
                        
                        plotterTime.Legend.Visibility = Visibility.Collapsed;

                        if (border_Uid.Visibility != System.Windows.Visibility.Visible)
                        {
                            border_Uid.Visibility = System.Windows.Visibility.Visible;
                        }
                        textBlock_Range.Text = string.Format("±{0}g", mi.MeasParam.Range_g);
                        if (mi.MeasParam.AxisCount > 1)
                        {
                            if (mi.MeasParam.IsAxisPresent_X && mi.MeasParam.IsAxisPresent_Y && mi.MeasParam.IsAxisPresent_Z && mi.MeasParam.IsAxisPresent_R && mi.MeasParam.IsAxisPresent_T)
                            {
                                textBlock_Axis.Text = "X, Y, Z, R & T Axis";
                            }
                            else
                            {
                                if (mi.MeasParam.IsAxisPresent_X && mi.MeasParam.IsAxisPresent_Y && mi.MeasParam.IsAxisPresent_Z)
                                {
                                    textBlock_Axis.Text = "X, Y & Z Axis";
                                }
                                if (mi.MeasParam.IsAxisPresent_R && mi.MeasParam.IsAxisPresent_T)
                                {
                                    textBlock_Axis.Text = "R & T Axis";
                                }
                            }
                        }
                        else
                        {
                            if (mi.MeasParam.IsAxisPresent_X)
                            {
                                textBlock_Axis.Text = "X Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_Y)
                            {
                                textBlock_Axis.Text = "Y Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_Z)
                            {
                                textBlock_Axis.Text = "Z Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_R)
                            {
                                textBlock_Axis.Text = "R Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_T)
                            {
                                textBlock_Axis.Text = "T Axis";
                            }
                        }
                        textBlock_NumMeas.Text = string.Format("{0} Measurements", mi.Header.NumMeasurementsPerAxis);
                        textBlock_SampleRate.Text = string.Format("{0} Hz", mi.RealSampleRate_Hz);
                        if (border_Temps.Visibility != System.Windows.Visibility.Visible)
                        {
                            border_Temps.Visibility = System.Windows.Visibility.Visible;
                        }
                        textBlock_TempStart.Text = string.Format("{0}°C", mi.ProcessInfo.TempStart);
                        textBlock_TempEnd.Text = string.Format("{0}°C", mi.ProcessInfo.TempEnd);
                        if (path_Arrow.Visibility != System.Windows.Visibility.Visible)
                        {
                            path_Arrow.Visibility = System.Windows.Visibility.Visible;
                        }
                        telid = textBlock_Uid.Text;
                    });

                    // The log is written outside the dispatcher call, from the lists filled in the
                    // loop, and its success is only traced.
                    bool success = LogWriter.SaveLog_Transient(telid, m_ReaderID, lst_time.ToArray(), lst_x.ToArray(), lst_y.ToArray(), lst_z.ToArray(), lst_r.ToArray(), lst_t.ToArray(), mi.Header.NumMeasurementsPerAxis, mi.RealSampleRate_Hz, mi.MeasParam.Range_g);
                    Tracer.WriteLine("Log file saved: " + success.ToString());
                }

                if (mi.FftMeasurement != null)
                {
                    // An FFT with no points just re-enables the buttons and returns, without a
                    // plot or a log.
                    if (mi.FftMeasurement.Values.Count == 0)
                    {
                        SetStartButtonsEnabled(true);
                        return;
                    }

                    string tbFft = "";
                    List<Point_XdoubleYdouble> fftValues = mi.FftMeasurement.Values;

                    List<string> lst_frequencies = new List<string>();
                    List<string> lst_amplitudes = new List<string>();

                    // Frequencies are written with at most two decimals and amplitudes without
                    // formatting, both to the log lists and to the text box.
                    foreach (Point_XdoubleYdouble p in fftValues)
                    {
                        lst_frequencies.Add(string.Format("{0:0.##}", p.ValueX));
                        lst_amplitudes.Add(string.Format("{0}", p.ValueY));
                        tbFft += string.Format("{0:0.##}Hz:     {1}mg\n", p.ValueX, p.ValueY);
                    }

                    string telid = "";
                    this.Dispatcher.Invoke(() =>
                    {

                        if (string.IsNullOrEmpty(tbFft) == false)
                        {
                            textBox_fft.Text = tbFft;
                            grid_Fft.Visibility = Visibility.Visible;
                        }

                        plotterNumber.Visibility = Visibility.Visible;
                        plotterTime.Visibility = Visibility.Hidden;

                        // The FFT goes on the numeric plotter, while the time plotter is hidden,
                        // so only one plot shows at a time.
                        EnumerableDataSource<Point_XdoubleYdouble> gDataSource = new EnumerableDataSource<Point_XdoubleYdouble>(fftValues);
                        gDataSource.SetXMapping(x => x.ValueX);
                        gDataSource.SetYMapping(y => y.ValueY);
                        plotterNumber.AddLineGraph(gDataSource, System.Windows.Media.Colors.Black);
                        plotterNumber.Legend.Visibility = Visibility.Collapsed;

                        if (border_Uid.Visibility != System.Windows.Visibility.Visible)
                        {
                            border_Uid.Visibility = System.Windows.Visibility.Visible;
                        }
                        textBlock_Range.Text = string.Format("±{0}g", mi.MeasParam.Range_g);
                        if (mi.MeasParam.AxisCount > 1)
                        {
                            if (mi.MeasParam.IsAxisPresent_X && mi.MeasParam.IsAxisPresent_Y && mi.MeasParam.IsAxisPresent_Z && mi.MeasParam.IsAxisPresent_R && mi.MeasParam.IsAxisPresent_T)
                            {
                                textBlock_Axis.Text = "X, Y, Z, R & T Axis";
                            }
                            else
                            {
                                if (mi.MeasParam.IsAxisPresent_X && mi.MeasParam.IsAxisPresent_Y && mi.MeasParam.IsAxisPresent_Z)
                                {
                                    textBlock_Axis.Text = "X, Y & Z Axis";
                                }
                                if (mi.MeasParam.IsAxisPresent_R && mi.MeasParam.IsAxisPresent_T)
                                {
                                    textBlock_Axis.Text = "R & T Axis";
                                }
                            }
                        }
                        else
                        {
                            if (mi.MeasParam.IsAxisPresent_X)
                            {
                                textBlock_Axis.Text = "X Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_Y)
                            {
                                textBlock_Axis.Text = "Y Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_Z)
                            {
                                textBlock_Axis.Text = "Z Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_R)
                            {
                                textBlock_Axis.Text = "R Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_T)
                            {
                                textBlock_Axis.Text = "T Axis";
                            }
                        }
                        textBlock_NumMeas.Text = string.Format("{0} Measurements", mi.Header.NumMeasurementsPerAxis);
                        textBlock_SampleRate.Text = string.Format("{0} Hz", mi.RealSampleRate_Hz);
                        if (border_Temps.Visibility != System.Windows.Visibility.Visible)
                        {
                            border_Temps.Visibility = System.Windows.Visibility.Visible;
                        }
                        textBlock_TempStart.Text = string.Format("{0}°C", mi.ProcessInfo.TempStart);
                        textBlock_TempEnd.Text = string.Format("{0}°C", mi.ProcessInfo.TempEnd);
                        if (path_Arrow.Visibility != System.Windows.Visibility.Visible)
                        {
                            path_Arrow.Visibility = System.Windows.Visibility.Visible;
                        }
                        telid = textBlock_Uid.Text;
                        if (Platform.IsMSSComputer)
                        {
                            textBlock_Extra.Text = string.Format("Shift = {0}", mi.ProcessInfo.ShiftValue);
                        }
                    });

                    // The FFT log also records the axis byte of the measurement parameters, which
                    // the transient log does not.
                    bool success = LogWriter.SaveLog_Fft(telid, m_ReaderID, lst_frequencies.ToArray(), lst_amplitudes.ToArray(), mi.RealSampleRate_Hz, mi.MeasParam.Range_g,mi.MeasParam.AxisByte);
                    Tracer.WriteLine("Log file saved: " + success.ToString());
                }

                // A rotation speed result is only shown as whole rpm text; it is not logged.
                if (mi.RotationSpeedMeasurement != null)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        textBlock_MeasValue1.Text = string.Format("{0:0} rpm", mi.RotationSpeedMeasurement.Value_RPM);
                        textBlock_MeasValue1.Visibility = Visibility.Visible;
                        viewBoxTextMeasurement.Visibility = Visibility.Visible;

                        if (border_Uid.Visibility != System.Windows.Visibility.Visible)
                        {
                            border_Uid.Visibility = System.Windows.Visibility.Visible;
                        }
                        textBlock_Range.Text = string.Format("±{0}g", mi.MeasParam.Range_g);
                        if (mi.MeasParam.AxisCount > 1)
                        {
                            if (mi.MeasParam.IsAxisPresent_X && mi.MeasParam.IsAxisPresent_Y && mi.MeasParam.IsAxisPresent_Z && mi.MeasParam.IsAxisPresent_R && mi.MeasParam.IsAxisPresent_T)
                            {
                                textBlock_Axis.Text = "X, Y, Z, R & T Axis";
                            }
                            else
                            {
                                if (mi.MeasParam.IsAxisPresent_X && mi.MeasParam.IsAxisPresent_Y && mi.MeasParam.IsAxisPresent_Z)
                                {
                                    textBlock_Axis.Text = "X, Y & Z Axis";
                                }
                                if (mi.MeasParam.IsAxisPresent_R && mi.MeasParam.IsAxisPresent_T)
                                {
                                    textBlock_Axis.Text = "R & T Axis";
                                }
                            }
                        }
                        else
                        {
                            if (mi.MeasParam.IsAxisPresent_X)
                            {
                                textBlock_Axis.Text = "X Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_Y)
                            {
                                textBlock_Axis.Text = "Y Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_Z)
                            {
                                textBlock_Axis.Text = "Z Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_R)
                            {
                                textBlock_Axis.Text = "R Axis";
                            }
                            if (mi.MeasParam.IsAxisPresent_T)
                            {
                                textBlock_Axis.Text = "T Axis";
                            }
                        }
                        textBlock_NumMeas.Text = string.Format("{0} Measurements", mi.Header.NumMeasurementsPerAxis);
                        textBlock_SampleRate.Text = string.Format("{0} Hz", mi.RealSampleRate_Hz);
                        if (border_Temps.Visibility != System.Windows.Visibility.Visible)
                        {
                            border_Temps.Visibility = System.Windows.Visibility.Visible;
                        }
                        textBlock_TempStart.Text = string.Format("{0}°C", mi.ProcessInfo.TempStart);
                        textBlock_TempEnd.Text = string.Format("{0}°C", mi.ProcessInfo.TempEnd);
                        if (path_Arrow.Visibility != System.Windows.Visibility.Visible)
                        {
                            path_Arrow.Visibility = System.Windows.Visibility.Visible;
                        }

                        if (Platform.IsMSSComputer)
                        {
                            textBlock_Extra.Text = string.Format("Shift = {0}", mi.ProcessInfo.ShiftValue);
                        }
                    });
                }
                // This status appears only after every block above has run without returning early
                // or throwing.
                SetStatusLabel("Completed", false, false);
            }
            catch (Exception _ex)
            {
                Tracer.WriteLine(_ex.ToString());
                Tracer.WriteLine(_ex.Message);
                SetStatusLabel("Error", false, true);
            }
            // Runs after the try block, including after an exception, so an error status still
            // leaves the start buttons usable. The early returns inside the try skip it, but each
            // of those paths enables the buttons itself.
            SetStartButtonsEnabled(true);
        }

        /// <summary>
        /// Widens the running min and max to include the value. Starting from double.MaxValue and
        /// double.MinValue, the first value becomes both.
        /// </summary>
        private void UpdateMinMax(double _currentVal, ref double _lastMin, ref double _lastMax)
        {
            if (_currentVal > _lastMax)
            {
                _lastMax = _currentVal;
            }
            if (_currentVal < _lastMin)
            {
                _lastMin = _currentVal;
            }
        }

        /// <summary>
        /// Opens the profile dialog on the UI thread. On OK it rebuilds the selection from the
        /// choice and starts the write search; on cancel it clears the screen. Dispatcher.Invoke
        /// waits, so the calling thread is held until the dialog closes.
        /// </summary>
        private void ProfileInfoReadCompleted()
        {
            // No selection object means no read answer succeeded, so there is nothing to choose
            // from and no dialog opens.
            if (m_ProfileSelection == null)
            {
                return;
            }

            // Ask the user for the profile desired
            this.Dispatcher.Invoke(() =>
            {
                SetStartButtonsEnabled(true);
                SetLoadDataProgressBarValue(100, 100);

                // The dialog gets the selection object filled by the read handlers; its selected
                // mode and profile indexes are read back when it closes with true.
                ProfileSelectionWindow ps = new ProfileSelectionWindow(m_ProfileSelection);
                ps.Owner = this;
                if (ps.ShowDialog() == true)
                {
                    // The password flag is copied before the object is replaced, because the new
                    // object is built only from the four block bytes and would otherwise lose it.
                    bool pwdProtected = m_ProfileSelection.IsPasswordSecured;
                    // The four bytes match the block layout written at address 256: two zeros,
                    // then mode and profile, each cut down to a byte.
                    m_ProfileSelection = new ProfileSelection(new byte[] { 0, 0, (byte)ps.SelectedModeIndex, (byte)ps.SelectedProfileIndex });
                    if (pwdProtected == true)
                    {
                        m_ProfileSelection.Set_PasswordSecured();
                    }
                    // Clearing the random bytes makes the write run's password commands wait for a
                    // fresh GET_RANDOM answer instead of reusing the one from the read run.
                    m_RndBytes = null;

                    if (m_IntControl != null)
                    {
                        List<Command> cmdList = new List<Command>();
                        if (m_IsScanOnlyOnKeyEnabled == true)
                        {
                            cmdList.Add(new Command("SET Pw_DISPLAY",
                                m_IntControl.getv4Command(0x10, iIDv4.Reader_CMDs.Display,
                                    new byte[] { 0x00, 0x04, 0x11, 0x3C }.Concat(Encoding.ASCII.GetBytes(new string(' ', 50) + "Press SCAN")).ToArray()),
                                (CommandInfo.BaseWait)null,
                                new CommandInfo.ErrorHandling(true, true)));
                        }
                        // This name routes the next search result to Ntag5FoundToWrite, which uses
                        // the selection built just above.
                        cmdList.Add(new Command("Search NTAG5 to write",
                            m_IntControl.get3000Command(0x20, (byte[])null),
                            (CommandInfo.BaseWait)null,
                            new CommandInfo.ErrorHandling(false, false, false)));
                        m_IntControl.StartSendingCommands(cmdList);
                    }
                    ClearControls();
                    progressBar_WAIT.BeginAnimation(ProgressBar.ValueProperty, null); //Clean Animations
                    progressBar_WAIT.Value = progressBar_WAIT.Minimum;
                    SetLoadDataProgressBarValue(0, 100);
                    if (m_IsScanOnlyOnKeyEnabled == true)
                    {
                        SetStatusLabel("waiting POCKETwork scan", true, false);
                    }
                    else
                    {
                        SetStatusLabel("Searching...", true, false);
                    }
                    SetStartButtonsEnabled(false);

                }
                else
                {
                    ClearControls();
                    SetStatusLabel("---", false, false);
                    SetLoadDataProgressBarValue(0, 100);
                }
            });
        }

        /// <summary>
        /// Animates the wait bar across the measurement time. A duration above 50 ms waits 50 ms on
        /// a one-shot timer, then animates 0 to 100 over the rest: 2000 ms becomes a 50 ms delay
        /// plus a 1950 ms animation, with the label "Total: 2s".
        /// </summary>
        private void StartMeasureProgressBarStoryboard(double measurementDuration)
        {
            // Infinite and NaN durations cannot build a TimeSpan for the animation, so the bar and
            // label are left unchanged.
            if (double.IsInfinity(measurementDuration))
            {
                return;
            }
            if (double.IsNaN(measurementDuration))
            {
                return;
            }

            //set ProgressBar to value 0 and do animation after 0.05sec
            if ((measurementDuration - 50) > 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (progressBar_WAIT.Maximum != 100)
                    {
                        progressBar_WAIT.Maximum = 100;
                    }
                    progressBar_WAIT.Value = progressBar_WAIT.Minimum;
                    SetStatusLabel("Measuring...", true, false);
                    label_MeasDuration.Text = string.Format("Total: {0}s", (measurementDuration / 1000));

                    DoubleAnimation anim = new DoubleAnimation(0, 100, new Duration(TimeSpan.FromMilliseconds(measurementDuration - 50)));

                    // The timer stops itself on the first tick, so the animation starts once,
                    // after the bar has been reset to its minimum.
                    System.Windows.Threading.DispatcherTimer timerRefresh = new System.Windows.Threading.DispatcherTimer();
                    timerRefresh.Interval = TimeSpan.FromMilliseconds(50);
                    timerRefresh.Tick += (sender, args) =>
                    {
                        timerRefresh.Stop();
                        progressBar_WAIT.BeginAnimation(ProgressBar.ValueProperty, anim);
                    };
                    timerRefresh.Start();

                });
            }
            //set ProgressBar to value 100
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (progressBar_WAIT.Maximum != 100)
                    {
                        progressBar_WAIT.Maximum = 100;
                    }
                    // For 50 ms or less there is no animation; the bar jumps to full at once.
                    progressBar_WAIT.Value = progressBar_WAIT.Maximum;
                    SetStatusLabel("Measuring...", true, false);
                    label_MeasDuration.Text = string.Format("Total: {0}s", (measurementDuration / 1000));

                });
            }
        }

        /// <summary>
        /// Sets the load-data bar and its percentage text. A value above the maximum shows a full
        /// bar. The text uses integer division: 640 of 1280 shows "50%", while 5 of 1280 gives 0
        /// and leaves the text empty.
        /// </summary>
        public void SetLoadDataProgressBarValue(int _value, int _maximum)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (progressBar_LoadData.Maximum != _maximum)
                {
                    progressBar_LoadData.Maximum = _maximum;
                }
                if (_value > progressBar_LoadData.Maximum)
                {
                    progressBar_LoadData.Value = progressBar_LoadData.Maximum;
                }
                else
                {
                    progressBar_LoadData.Value = _value;
                }
                if ((_value * 100) / _maximum > 0)
                {
                    label_LoadDataPercentage.Text = string.Format("{0}%", ((_value * 100) / _maximum));
                }
                else
                {
                    label_LoadDataPercentage.Text = "";
                }
            });
        }

        /// <summary>
        /// Start and Program follow the argument and Stop takes the opposite value, for both the
        /// main buttons and the start-up buttons. Focus moves to the start button of whichever set
        /// is visible.
        /// </summary>
        public void SetStartButtonsEnabled(bool _enabled)
        {
            this.Dispatcher.Invoke(() =>
            {
                button_Start.IsEnabled = _enabled;
                button_Program.IsEnabled = _enabled;
                button_Stop.IsEnabled = !_enabled;

                buttonStartup_Start.IsEnabled = _enabled;
                buttonStartup_Program.IsEnabled = _enabled;

                if(button_Start.Visibility == Visibility.Visible)
                {
                    button_Start.Focus();
                }

                // This check runs second, so if both start buttons were visible the start-up one
                // would end up with focus.
                if (buttonStartup_Start.Visibility == Visibility.Visible)
                {
                    buttonStartup_Start.Focus();
                }
            });
        }

        /// <summary>
        /// Neutral text uses the stored default brush, warnings use orange and errors use tomato.
        /// If both flags are true, tomato wins because it is applied last.
        /// </summary>
        public void SetStatusLabel(string _text, bool _warning, bool _error)
        {
            this.Dispatcher.Invoke(() =>
            {
                if ((_warning == false) && (_error == false))
                {
                    if (label_Status.Background != m_DefaultProgressBarBrush)
                    {
                        label_Status.Background = m_DefaultProgressBarBrush;
                    }
                }
                else
                {
                    if ((_warning == true) && (label_Status.Background != Brushes.Orange))
                    {
                        label_Status.Background = Brushes.Orange;
                    }
                    if ((_error == true) && (label_Status.Background != Brushes.Tomato))
                    {
                        label_Status.Background = Brushes.Tomato;
                    }
                }

                label_Status.Text = _text;

            });
        }

        /// <summary>
        /// Removes every line graph from both plotters and empties all result text, axis panels,
        /// UID and temperature fields, so a new run starts from a blank screen.
        /// </summary>
        private void ClearControls()
        {
            this.Dispatcher.Invoke(() =>
            {
                //remove the old lineGraphs
                List<LineGraph> lgList = new List<LineGraph>();
                // Line graphs are first collected into a separate list and removed afterwards, so
                // the Children collection is not changed while it is being indexed.
                for (int i = 0; i < plotterTime.Children.Count; i++)
                {
                    if (plotterTime.Children[i] is LineGraph)
                    {
                        lgList.Add(plotterTime.Children[i] as LineGraph);
                    }
                }
                foreach (LineGraph lg in lgList)
                {
                    if (plotterTime.Children.IndexOf(lg) >= 0)
                    {
                        plotterTime.Children.Remove(lg);
                    }
                }
                lgList.Clear();
                for (int i = 0; i < plotterNumber.Children.Count; i++)
                {
                    if (plotterNumber.Children[i] is LineGraph)
                    {
                        lgList.Add(plotterNumber.Children[i] as LineGraph);
                    }
                }
                foreach (LineGraph lg in lgList)
                {
                    if (plotterNumber.Children.IndexOf(lg) >= 0)
                    {
                        plotterNumber.Children.Remove(lg);
                    }
                }

                plotterTime.Visibility = Visibility.Collapsed;
                plotterNumber.Visibility = Visibility.Collapsed;
                viewBoxTextMeasurement.Visibility = Visibility.Collapsed;
                // Only the second measurement line is emptied, since DataReadCompleted appends to
                // it; the first line is always assigned whole.
                textBlock_MeasValue2.Text = "";
                textBlock_MeasValue1.Visibility = Visibility.Collapsed;
                textBlock_MeasValue2.Visibility = Visibility.Collapsed;

                textBox_x.Text = "";
                textBox_y.Text = "";
                textBox_z.Text = "";
                textBox_r.Text = "";
                textBox_t.Text = "";
                textBox_fft.Text = "";
                grid_Axis_x.Visibility = Visibility.Collapsed;
                grid_Axis_y.Visibility = Visibility.Collapsed;
                grid_Axis_z.Visibility = Visibility.Collapsed;
                grid_Axis_r.Visibility = Visibility.Collapsed;
                grid_Axis_t.Visibility = Visibility.Collapsed;
                grid_Fft.Visibility = Visibility.Collapsed;

                label_MeasDuration.Text = "";

                textBlock_Uid.Text = "";
                border_Uid.Visibility = Visibility.Collapsed;
                textBlock_MeasMode.Text = "";
                textBlock_ProfileName.Text = "";
                textBlock_Axis.Text = "";
                textBlock_NumMeas.Text = "";
                textBlock_Range.Text = "";
                textBlock_SampleRate.Text = "";
                textBlock_TempStart.Text = "";
                path_Arrow.Visibility = Visibility.Collapsed;
                textBlock_TempEnd.Text = "";
                border_Temps.Visibility = Visibility.Collapsed;

                textBlock_Extra.Text = "";

            });
        }
    }
}
