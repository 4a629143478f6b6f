#region Using

using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using Torrimex.Obdatra.Common;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Obdatra.SimNetInterface;
using Torrimex.Obdatra.TraceLoggingFilters;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.SingletonManagement;
using Navico.Helpers;
using Navico.OP30;
using Navico.SimNet;
using Navico.Pgn;
using Navico.Nmea2000;
using Navico.Pegasus;

#endregion

namespace Torrimex.Obdatra.DeviceManagement
{
    /// <summary>
    /// Holds ObdatraApp SimNet based keypad and data source implementation.
    /// </summary>
    public class SimnetKeypadManager
    {

        #region SimnetKeypadManager Member Variables

        private const int DURATION_DIRTY = 20;
        private const int DURATION_IDENTIFY = 10;
        private const int DURATION_RESTORE = 10;
        private const int INTERVAL_DIRTY = 50;
        private const byte SIMNET_GROUP_LOCAL = 0;

        public const string INDEX_NO_DATA_SOURCES = "7777";
        private const int UPPER_BOUND_THRESHOLD = 0;
        private const string _textNoDataSources = "None";

        private static readonly SimnetKeypadManager _instance;

        private bool _firstPass = true;
        private Navico.OP30.OP30Manager _keypadManager;
        private Navico.OP30.IOP30Device _selectedKeypad;
        private Navico.SimNet.ObdatraSourceSelection _dataSourceManager;
        private bool _toggleIdentify = true;
        private int _countIdentify = 0;
        private int _countRestore = 0;
        private Timer _timerIdentify;

        private TraceLogFilter _traceLogFilterDataSources = TraceLogFilters.SimNetDataSources;
        private TraceLogFilter _traceLogFilterKeypads = TraceLogFilters.SimNetKeypads;

        private List<Navico.OP30.IOP30Device> _keypadsToIdentify;
        private List<sbyte> _originalSoundLevel;
        private List<sbyte> _originalLightLevel;

        #endregion

        #region SimnetKeypadManager Constructor

        /// <summary>
        /// Static constructor creating the one and only instance and registering its state.
        /// </summary>
        static SimnetKeypadManager()
        {
            // The registry is marked as instantiating before construction and instantiated after,
            // so it can track construction of this singleton. The static constructor runs once, on
            // first use of the type.
            SingletonRegistry.SetInstantiationState(MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.Instantiating);
            _instance = new SimnetKeypadManager();
            SingletonRegistry.SetInstantiationState(MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.Instantiated);
        }

        /// <summary>
        ///  Private constructor to prevent instantiation from outside this class.
        /// </summary>
        private SimnetKeypadManager()
        {
            InitializeThis();
        }

        #endregion

        #region Instance Property

        /// <summary>
        /// Gets the static Singleton instance.
        /// </summary>
        /// <returns>The one and only instance of the SimnetKeypadManager class.</returns>
        public static SimnetKeypadManager Instance
        {
            [DebuggerStepThrough]
            get
            {
                return _instance;
            }
        }

        #endregion

        #region KeypadManager Property

        /// <summary>
        /// KeypadManager property (readonly)
        /// </summary>
        /// <returns>Instance of OP30Manager.</returns>
        public Navico.OP30.OP30Manager KeypadManager
        {
            get
            {
                return _keypadManager;
            }
        }

        #endregion

        #region SelectedKeypadID Property

        /// <summary>
        /// Id (device serial number) of selected SimNet keypad.
        /// </summary>
        public string SelectedKeypadID
        {
            set
            {
                uint pbSerialId;
                // Text that does not parse leaves the previous selection in place. A parsed id
                // with no matching keypad sets the selection to null, and the level properties
                // then read 0 and ignore writes.
                if (uint.TryParse(value, out pbSerialId))
                {
                    _selectedKeypad = FindKeypadBySerialID(pbSerialId);
                }
            }
        }

        #endregion

        #region KeypadSoundLevel Property

        /// <summary>
        /// Sound level of selected SimNet keypad device.
        /// </summary>
        public sbyte KeypadSoundLevel
        {
            get
            {
                if (_selectedKeypad != null)
                {
                    // A dirty keypad reports 0 instead of waiting. The 0 is indistinguishable from
                    // a real level of 0.
                    if (!_selectedKeypad.IsDirty)
                    {
                        return (sbyte)GetSettingFromKeypad(_selectedKeypad, "SoundVolume");
                    }
                }
                return 0;
            }

            set
            {
                if (_selectedKeypad != null)
                {
                    // The value is turned into text and parsed back to the property's type by
                    // reflection. A value outside that type's range is dropped.
                    ApplySettingToKeypad(_selectedKeypad, "SoundVolume", value.ToString());
                }
            }
        }

        #endregion

        #region KeypadLightLevel Property

        /// <summary>
        /// Brightness/Light level of selected SimNet keypad device.
        /// </summary>
        public sbyte KeypadLightLevel
        {
            get
            {
                if (_selectedKeypad != null)
                {
                    // Same rule as the sound level: no selection or a dirty keypad reads as 0.
                    if (!_selectedKeypad.IsDirty)
                    {
                        return (sbyte)GetSettingFromKeypad(_selectedKeypad, "LightIntensity");
                    }
                }

                return 0;
            }

            set
            {
                if (_selectedKeypad != null)
                {
                    ApplySettingToKeypad(_selectedKeypad, "LightIntensity", value.ToString());
                }
            }
        }

        #endregion

        #region InitializeThis Method

        /// <summary>
        /// Initialize variables, events, things here.
        /// </summary>
        private void InitializeThis()
        {
            // These watchdog settings are static on ThreadHelper, so they apply to the whole
            // process and not just this manager.
            ThreadHelper.WatchdogTimeoutInMilliseconds = 5000;
            ThreadHelper.WatchdogEnabled = true;

            // Both managers must exist before the event hookups below, which dereference
            // _dataSourceManager.
            _keypadManager = new Navico.OP30.OP30Manager();
            _dataSourceManager = new ObdatraSourceSelection();

            // Add any device manager events you want to capture here.
            _dataSourceManager.DeviceManager.DeviceFound += new EventHandler<Nmea2000DeviceEventArgs>(DeviceManager_DeviceFound);
            _dataSourceManager.DeviceManager.DeviceTimeout += new EventHandler<Nmea2000DeviceEventArgs>(DeviceManager_DeviceTimeout);
            _dataSourceManager.DeviceManager.DeviceVerified += new EventHandler<Nmea2000DeviceEventArgs>(DeviceManager_DeviceVerified);

            //Initilize events.
            HookupDataSourceEvents();
        }

        #endregion

        #region DeviceManager_DeviceVerified Method

        /// <summary>
        /// Device manager's device verified handler.  For this sample app only,primarily used as a reference.
        /// May be removed for simplification in the actual production app implementation.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Device event args.</param>
        private void DeviceManager_DeviceVerified(object sender, Nmea2000DeviceEventArgs e)
        {
            _traceLogFilterDataSources.WriteLine(TraceLevel.Verbose, "Verified: " + e.Device.Nmea2000Address + " ID: " + ((IProductInformation)e.Device).ManufacturersModelId);
        }

        #endregion

        #region DeviceManager_DeviceTimeout Method

        /// <summary>
        /// Device manager's device timeout handler.  For this sample app only,primarily used as a reference.
        /// May be removed for simplification in the actual production app implementation.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Device event args.</param>
        private void DeviceManager_DeviceTimeout(object sender, Nmea2000DeviceEventArgs e)
        {
            _traceLogFilterDataSources.WriteLine(TraceLevel.Verbose, "DeviceTimeout: " + e.Device.Nmea2000Address);
        }

        #endregion

        #region DeviceManager_DeviceFound Method

        /// <summary>
        /// Device manager's device found handler.  For this sample app only, primarily used as a reference.  
        /// May be removed for simplification in the actual production app implementation.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Device event args.</param>
        private void DeviceManager_DeviceFound(object sender, Nmea2000DeviceEventArgs e)
        {
            _traceLogFilterDataSources.WriteLine(TraceLevel.Verbose, "DeviceFound: " + e.Device.Nmea2000Address);
        }

        #endregion

        #region ClaimKeypad Method

        /// <summary>
        /// Claim keypad by setting Master ID and Group ID. Only claim local keypad.
        /// </summary>
        /// <param name="prKeypadID">Id of selected SimNet keypad device.</param>
        public void ClaimKeypad(string prKeypadID)
        {
            uint pbSerialId;
            // A non-numeric id, or one with no matching keypad, makes the claim do nothing at all.
            if (uint.TryParse(prKeypadID, out pbSerialId))
            {
                try
                {
                    Navico.OP30.IOP30Device pbOP30Selected = FindKeypadBySerialID(pbSerialId);

                    if (pbOP30Selected != null)
                    {
                        // MasterId is set to this display's own NMEA 2000 unique id first, then
                        // GroupId to the local group 0. Both go through the dirty wait, so the
                        // second write waits for the first to settle.
                        ApplySettingToKeypad(pbOP30Selected,
                                    "MasterId",
                                    Navico.Pegasus.PegasusInterface.Instance.Nmea2000UniqueId.ToString());

                        ApplySettingToKeypad(pbOP30Selected,
                                    "GroupId",
                                    SIMNET_GROUP_LOCAL.ToString());
                    }
                }

                catch (Exception exception)
                {
                    // Failures are published rather than thrown, so the caller cannot tell whether
                    // the claim succeeded.
                    ExceptionManager.Publish(exception);
                }
            }
        }

        #endregion

        #region IdentifyKeypad Method

        /// <summary>
        /// Identify keypad by playing a sound and "strobing" the keypad light.
        /// </summary>
        /// <param name="prKeypadID">Primary or secondary keypad.</param>
        public void IdentifyKeypad(string prKeypadID)
        {
            uint pbSerialId;
            if (uint.TryParse(prKeypadID, out pbSerialId))
            {
                Navico.OP30.IOP30Device pbOP30Selected = FindKeypadBySerialID(pbSerialId);

                if (pbOP30Selected != null)
                {
                    // The keypad to identify becomes the selected keypad, so later volume and
                    // light property calls act on it as well.
                    _selectedKeypad = pbOP30Selected;
                    TimerCallback pbCallback = new TimerCallback(IdentifyKeypadTick);
                    // An identify already in progress is stopped first, so only one timer ticks
                    // against the shared counters; the new one carries on from them.
                    if (_timerIdentify != null)
                    {
                        _timerIdentify.Dispose();
                    }
                    _timerIdentify = new Timer(pbCallback, null, 0, 500);
                }
            }
        }

        #endregion

        #region IdentifyKeypads Method

        /// <summary>
        /// Identify keypad by playing a sound and "strobing" the keypad light.
        /// </summary>
        /// <param name="prOP30s">List of OP30's.</param>
        public void IdentifyKeypads(List<Navico.OP30.IOP30Device> prOP30s)
        {
            // The caller's list is kept by reference and used on every tick until the restore, so
            // it must stay unchanged for about 10 seconds.
            _keypadsToIdentify = prOP30s;
            TimerCallback pbCallback = new TimerCallback(IdentifyKeypadsTick);
            // Due time 0 makes the first tick run at once, and it then repeats every 500 ms.
            // Keeping the timer in a field holds a reference so it is not collected while running.
            // An identify already in progress is stopped first, as in IdentifyKeypad.
            if (_timerIdentify != null)
            {
                _timerIdentify.Dispose();
            }
            _timerIdentify = new Timer(pbCallback, null, 0, 500);
        }

        #endregion

        #region FindKeypadBySerialID Method

        /// <summary>
        /// Find keypad by serial id.
        /// </summary>
        /// <param name="prKeypadID">Keypad id (serial id) in string format.</param>
        /// <returns>Keypad device.</returns>
        public Navico.OP30.IOP30Device FindKeypadBySerialID(string prKeypadID)
        {
            Navico.OP30.IOP30Device keypad = null;

            uint pbSerialId;
            if (uint.TryParse(prKeypadID, out pbSerialId))
            {
                keypad = FindKeypadBySerialID(pbSerialId);
            }

            return keypad;
        }

        #endregion

        #region FindKeypadBySerialID Method

        /// <summary>
        /// Find keypad by serial id.
        /// </summary>
        /// <param name="prKeypadID">Keypad id (serial id) in uint format.</param>
        /// <returns>Keypad device.</returns>
        public Navico.OP30.IOP30Device FindKeypadBySerialID(uint prKeypadID)
        {
            Navico.OP30.IOP30Device keypad = null;

            //Use 'foreach' syntax to enumerate through available keypads.
            foreach (Navico.OP30.IOP30Device pbOP30 in _keypadManager.GetOP30s())
            {
                // This unboxing needs the Nmea2000UniqueId property to be exactly uint. Any other
                // boxed type throws.
                uint deviceSerialNumber = (uint)this.GetSettingFromKeypad(pbOP30, "Nmea2000UniqueId");

                if (deviceSerialNumber == prKeypadID)
                {
                    keypad = pbOP30;
                    break;
                }
            }

            return keypad;
        }

        #endregion

        #region IdentifyKeypadTick Method

        /// <summary>
        /// Tick callback to toggle select keypad on/off to identify it.
        /// </summary>
        /// <param name="objState">Unused state object.</param>
        private void IdentifyKeypadTick(object objState)
        {
            // Runs on a thread-pool thread every 500 ms. Ticks 0 to 9 alternate on and off,
            // starting with on, and the 11th tick stops the timer. That is about 5 seconds of
            // strobing. Tick 9 is an off tick, so the keypad is left silent with light 0, and its
            // earlier level is not put back.
            if (_countIdentify++ >= DURATION_IDENTIFY)
            {
                _countIdentify = 0;
                _toggleIdentify = true;
                // The counter and toggle are reset before disposing so the next identify starts
                // with an on tick. Both identify paths share these fields and _timerIdentify, so
                // only one identification should run at a time.
                _timerIdentify.Dispose();
                return;
            }

            try
            {
                if (_toggleIdentify)
                {
                    _toggleIdentify = false;
                    // The sound is started and the light is set to 100 in the same tick, so beep
                    // and flash stay in step.
                    _selectedKeypad.PlaySound(1, 2);
                    ApplySettingToKeypad(_selectedKeypad, "LightIntensity", "100");
                }

                else
                {
                    _toggleIdentify = true;
                    _selectedKeypad.PlaySound(0, 0);
                    // The light is set twice, once directly on the device and once through the
                    // dirty-waiting reflection path.
                    _selectedKeypad.LightIntensity = 0;
                    ApplySettingToKeypad(_selectedKeypad, "LightIntensity", "0");
                }
            }

            catch (OP30Exception)
            {
                //We can get the SimNet error 24 if we are dirty when sending.
            }
        }

        #endregion

        #region IdentifyKeypadsTick Method

        /// <summary>
        /// Tick callback to toggle identified keypads off/on to identify them.
        /// </summary>
        /// <param name="objState">Unused state object.</param>
        private void IdentifyKeypadsTick(object objState)
        {
            // The dirty-wait budget below is shared by every keypad in the restore loop and is
            // never reset inside it. Once more than 10 sleeps of 50 ms have been spent in total,
            // the remaining keypads get their light level written without waiting.
            int countDirtyWait = 0;

            try
            {
                // Timeline at 500 ms per tick: ticks 0 to 9 strobe. Ticks 10 to 19 only count
                // _countRestore and return, giving the keypads about 5 seconds to settle. Tick 20
                // restores the saved levels and stops, about 10 seconds after the start.
                // _countIdentify keeps rising through the wait, which is what keeps execution in
                // this branch.
                if (this._countIdentify++ >= DURATION_IDENTIFY)
                {
                    if (this._countRestore++ >= DURATION_RESTORE)
                    {
                        // All shared state, including _firstPass, is reset before the restore so a
                        // later IdentifyKeypads call captures fresh original levels.
                        this._countIdentify = 0;
                        this._countRestore = 0;
                        this._toggleIdentify = true;
                        this._firstPass = true;
                        this._timerIdentify.Dispose();

                        // The restore relies on index i matching the order the levels were saved
                        // in. _keypadsToIdentify must not be reordered or resized while
                        // identification runs.
                        int i = 0;
                        foreach (Navico.OP30.IOP30Device p in _keypadsToIdentify)
                        {
                            // Volume is written first and its dirty flag is awaited before the
                            // light is written. Writing to a dirty keypad can fail.
                            this.ApplySettingToKeypad(p, "SoundVolume",
                                this._originalSoundLevel[i].ToString());

                            while (p.IsDirty)
                            {
                                Thread.Sleep(INTERVAL_DIRTY);
                                if (countDirtyWait++ > 10)
                                {
                                    _traceLogFilterKeypads.WriteLine(TraceLevel.Warning, "OP30 dirty timeout while restoring LightIntensity");
                                    break;
                                }
                            }
                            this.ApplySettingToKeypad(p, "LightIntensity",
                                this._originalLightLevel[i++].ToString());
                        }
                    }

                    return;
                }

                // Runs on the first tick only, before anything is changed, so the saved values are
                // the user's levels and not the strobe values.
                if (this._firstPass)
                {
                    this._firstPass = false;

                    this._originalSoundLevel = new List<sbyte>();
                    this._originalLightLevel = new List<sbyte>();

                    //Store off original keypad volumes and light levels beforing identifying.
                    foreach (Navico.OP30.IOP30Device p in this._keypadsToIdentify)
                    {
                        // These unboxing casts need the properties to be sbyte. A missing property
                        // yields a plain object and the cast throws, which the OP30Exception
                        // handler does not catch.
                        this._originalSoundLevel.Add((sbyte)this.GetSettingFromKeypad(p,
                            "SoundVolume"));
                        this._originalLightLevel.Add((sbyte)this.GetSettingFromKeypad(p,
                            "LightIntensity"));
                    }
                }

                if (this._toggleIdentify)
                {
                    this._toggleIdentify = false;

                    foreach (Navico.OP30.IOP30Device p in this._keypadsToIdentify)
                    {
                        p.PlaySound(1, 2);
                        this.ApplySettingToKeypad(p,
                            "LightIntensity", "100");
                    }
                }

                else
                {
                    this._toggleIdentify = true;
                    foreach (Navico.OP30.IOP30Device p in this._keypadsToIdentify)
                    {
                        p.PlaySound(0, 0);
                        this.ApplySettingToKeypad(p,
                            "LightIntensity", "0");
                    }
                }
            }
            catch (OP30Exception exception)
            {
                //We can get the SimNet error 24 if we are dirty when sending.
                ExceptionManager.Publish(exception);
            }
        }

        #endregion

        #region GetSettingFromKeypad Method

        /// <summary>
        /// Get a keypad attribute.
        /// </summary>
        /// <param name="prKeypad">Keypad device.</param>
        /// <param name="prAttributeName">Attribute name.</param>
        /// <returns>Attribute value.</returns>
        public object GetSettingFromKeypad(Navico.OP30.IOP30Device prKeypad, string prAttributeName)
        {
            // Waits up to about 1.1 seconds for the keypad to stop being dirty. The post-increment
            // check breaks after the 22nd sleep of 50 ms. After a timeout the read still happens,
            // and only a warning is logged.
            int countDirtyWait = 0;
            while (prKeypad.IsDirty)
            {
                Thread.Sleep(INTERVAL_DIRTY);
                if (countDirtyWait++ > DURATION_DIRTY)
                {
                    _traceLogFilterKeypads.WriteLine(TraceLevel.Warning, "OP30 dirty timeout while reading " + prAttributeName);
                    break;
                }
            }
            return this.GetSettingFromObject(prKeypad, prAttributeName);
        }

        #endregion

        #region ApplySettingToKeypad Method

        /// <summary>
        /// Apply settings to keypad.
        /// </summary>
        /// <param name="prKeypad">Keypad device.</param>
        /// <param name="prAttributeName">Attribute name.</param>
        /// <param name="prAttributeValue">Attribute value.</param>
        public void ApplySettingToKeypad(Navico.OP30.IOP30Device prKeypad, string prAttributeName, string prAttributeValue)
        {
            // Same wait as in GetSettingFromKeypad: up to 22 sleeps of 50 ms, then the write is
            // attempted anyway. This blocks the calling thread, including a timer thread during
            // identify.
            int countDirtyWait = 0;
            while (prKeypad.IsDirty)
            {
                Thread.Sleep(INTERVAL_DIRTY);
                if (countDirtyWait++ > DURATION_DIRTY)
                {
                    _traceLogFilterKeypads.WriteLine(TraceLevel.Warning, "OP30 dirty timeout while setting " + prAttributeName);
                    break;
                }
            }

            // Any failure below is silent. An unknown property, an empty value, a failed
            // conversion or a read-only property all leave the keypad unchanged.
            this.ApplySettingToObject(prKeypad, prAttributeName, prAttributeValue);
        }

        #endregion

        #region TEXT_NO_DATA_SOURCES Property

        /// <summary>
        /// Value for getting the word None = no data sources.
        /// </summary>
        public static string TEXT_NO_DATA_SOURCES
        {
            get
            {
                // The text is translated on every read, so it follows the current language at the
                // moment of the call.
                return LT.Get(_textNoDataSources);
            }
        }

        #endregion

        #region NoDataSources Property

        /// <summary>
        /// True when there are no data sources.
        /// </summary>
        public bool NoDataSources
        {
            get
            {
                return (_dataSourceManager.NoSources);
            }
        }

        #endregion

        #region HookupEvents Method

        /// <summary>
        /// Attaches all event handlers.
        /// </summary>
        private void HookupDataSourceEvents()
        {
            _dataSourceManager.DataSourcesChangedCompass += new EventHandler(OnDataSourcesChangedCompass);
            _dataSourceManager.DataSourcesChangedWaterSpeed += new EventHandler(OnDataSourcesChangedWaterSpeed);
            _dataSourceManager.DataSourcesChangedPosition += new EventHandler(OnDataSourcesChangedPosition);
            _dataSourceManager.DataSourcesChangedWindApparent += new EventHandler(OnDataSourcesChangedWindApparent);
            _dataSourceManager.DataSourcesChangedWindCalculated += new EventHandler(OnDataSourcesChangedWindCalculated);
            _dataSourceManager.DataSourcesChangedDepth += new EventHandler(OnDataSourcesChangedDepth);
            _dataSourceManager.DataSourcesChangedTemperature += new EventHandler(OnDataSourcesChangedTemperature);
            _dataSourceManager.DataSourcesChangedEnvironment += new EventHandler(OnDataSourcesChangedEnvironment);
            _dataSourceManager.DataSourcesChangedDistanceLog += new EventHandler(OnDataSourcesChangedDistanceLog);

            _dataSourceManager.AutoSourceSelectionStarted += new EventHandler(OnAutoSourceSelectionStarted);
            _dataSourceManager.SourceSelectionCompleted += new EventHandler(OnAutoSourceSelectionCompleted);
            _dataSourceManager.AutoSourceSelectionProgressChanged += new EventHandler<ProgressChangedEventArgs>(OnAutoSourceSelectionProgressChanged);
        }

        #endregion

        #region OnAutoSourceSelectionStarted Method

        /// <summary>
        /// Auto source selection started invoker
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="args">Args.</param>
        private void OnAutoSourceSelectionStarted(object sender, EventArgs args)
        {
            DataSourcesChangedDelegate DataSourcesChangedMethod =
            new DataSourcesChangedDelegate(OnAutoSourceSelectionStartedOnGUI);
            // Marshalled through SingletonApplicationContext.Invoke, unlike the per-measurement
            // change events, which are raised on the caller's thread.
            SingletonApplicationContext.Invoke(DataSourcesChangedMethod, true, new object[] { sender, args });
        }

        #endregion

        #region OnAutoSourceSelectionStartedOnGUI Method

        /// <summary>
        /// Auto source selection started invoker on GUI.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="args">Args.</param>
        private void OnAutoSourceSelectionStartedOnGUI(object sender, EventArgs args)
        {
            this.OnDataSourcesAutoSourceSelectionStarted();
        }

        #endregion

        #region OnAutoSourceSelectionProgressChanged Method

        /// <summary>
        /// Auto source selection progress changed invoker
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="args">Args.</param>
        private void OnAutoSourceSelectionProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            DataSourcesSelectionProgressDelegate DataSourcesChangedMethod =
            new DataSourcesSelectionProgressDelegate(OnAutoSourceSelectionProgressChangedOnGUI);
            // Same marshalling as the other auto-selection events, carrying the progress
            // arguments.
            SingletonApplicationContext.Invoke(DataSourcesChangedMethod, true, new object[] { sender, args });
        }

        #endregion

        #region OnAutoSourceSelectionProgressChangedOnGUI Method

        /// <summary>
        /// Auto source selection progress changed invoker on GUI.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Args.</param>
        private void OnAutoSourceSelectionProgressChangedOnGUI(object sender, ProgressChangedEventArgs e)
        {
            this.OnDataSourcesAutoSelectionProgress(e);
        }

        #endregion

        #region OnAutoSourceSelectionCompleted Method

        /// <summary>
        /// Auto source selection completed invoker
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="args">Args.</param>
        private void OnAutoSourceSelectionCompleted(object sender, EventArgs args)
        {
            DataSourcesChangedDelegate DataSourcesChangedMethod =
            new DataSourcesChangedDelegate(OnAutoSourceSelectionCompletedOnGUI);
            SingletonApplicationContext.Invoke(DataSourcesChangedMethod, true, new object[] { sender, args });
        }

        #endregion

        #region OnAutoSourceSelectionCompletedOnGUI Method

        /// <summary>
        /// Auto source selection completed invoker on GUI
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="args">Args.</param>
        private void OnAutoSourceSelectionCompletedOnGUI(object sender, EventArgs args)
        {
            this.OnDataSourcesAutoSourceSelectionCompleted();
        }

        #endregion

        #region DatasourcesAutoSelectionProgress Event

        /// <summary>
        /// Allows the main interface to subscribe to progress events.
        /// </summary>
        public event ProgressChangedEventHandler DatasourcesAutoSelectionProgress;

        /// <summary>
        /// Executes the DatasourcesAutoSelectionProgress event
        /// </summary>
        private void OnDataSourcesAutoSelectionProgress(ProgressChangedEventArgs args)
        {
            LogIt();

            // The null check and the invoke read the event field twice. Handlers are called on the
            // thread that reached this method.
            if (DatasourcesAutoSelectionProgress != null)
            {
                DatasourcesAutoSelectionProgress(this, args);
            }
        }

        #endregion

        #region DataSourcesAutoSourceSelectionStarted Event

        /// <summary>
        /// When auto source selection starts.
        /// </summary>
        public event EventHandler DataSourcesAutoSourceSelectionStarted;


        /// <summary>
        /// Executes the DataSourcesAutoSourceSelectionStarted event
        /// </summary>
        private void OnDataSourcesAutoSourceSelectionStarted()
        {
            LogIt();

            if (DataSourcesAutoSourceSelectionStarted != null)
            {
                DataSourcesAutoSourceSelectionStarted(this, new EventArgs());
            }
        }

        #endregion

        #region DatasourcesAutoSourceSelectionCompleted Event

        /// <summary>
        /// When auto source selection completed.
        /// </summary>
        public event EventHandler DatasourcesAutoSourceSelectionCompleted;

        /// <summary>
        /// Executes the DatasourcesAutoSourceSelectionCompleted event
        /// </summary>
        private void OnDataSourcesAutoSourceSelectionCompleted()
        {
            LogIt();

            if (DatasourcesAutoSourceSelectionCompleted != null)
            {
                DatasourcesAutoSourceSelectionCompleted(this, new EventArgs());
            }
        }

        #endregion

        #region DatasourcesLocalResetStarted Event

        /// <summary>
        /// When auto source selection started from the local reset
        /// </summary>
        public event EventHandler DatasourcesLocalResetStarted;


        /// <summary>
        /// Executes the DataSourcesLocalResetStarted event
        /// </summary>
        private void OnDataSourcesLocalResetStarted()
        {
            LogIt();

            if (DatasourcesLocalResetStarted != null)
            {
                DatasourcesLocalResetStarted(this, new EventArgs());
            }
        }

        #endregion

        #region SetAutoDataSourceSelection Method

        /// <summary>
        /// Set auto data source selection.
        /// </summary>
        public void SetAutoDataSourceSelection()
        {
            _dataSourceManager.StartAutoSourceSelection();
            LogIt();
        }

        #endregion

        #region SetLocalResetDataSourceSelection Method

        /// <summary>
        /// Set local reset data source selection.
        /// </summary>
        public void SetLocalResetDataSourceSelection()
        {
            // The local-reset event is raised before the selections are cleared, so listeners see
            // it before any change events caused by the reset.
            OnDataSourcesLocalResetStarted();
            _dataSourceManager.ClearAndResetLocalSourceSelections();
            LogIt();
        }

        #endregion

        #region SetGlobalResetDataSourceSelection Method

        /// <summary>
        /// Set global reset data source selection.
        /// </summary>
        public void SetGlobalResetDataSourceSelection()
        {
            // The global selections are cleared first, so automatic selection then starts from an
            // empty set.
            _dataSourceManager.ClearGlobalSourceSelections();
            _dataSourceManager.StartAutoSourceSelection();
            LogIt();
        }

        #endregion

        #region GetDataSourcesCompass Method

        /// <summary>
        /// Get compass data source options. Two dimensional array of name
        /// value pairs: key, display_text.  Fill "None" if the size is zero.
        /// </summary>
        /// <returns>Array of data source devices for compass.</returns>
        public string[,] GetDataSourcesCompass()
        {
            string[,] devices = _dataSourceManager.GetDevicesCompass();

            int rows = devices.GetLength(0);
            // An empty list is replaced by one placeholder row, key INDEX_NO_DATA_SOURCES with the
            // translated "None", so the UI always gets at least one row. The setters ignore that
            // key.
            if (rows <= UPPER_BOUND_THRESHOLD)
            {
                // Rows always have two columns: column 0 holds the key and column 1 the display
                // text.
                devices = new string[1, 2];
                devices[0, 0] = INDEX_NO_DATA_SOURCES;
                devices[0, 1] = TEXT_NO_DATA_SOURCES;
            }

            // For example, rows {"12","GPS"} and {"7","Compass"} log as "12 GPS \n7 Compass \n".
            LogIt(TwoDArrayToString(devices));
            return (devices);
        }

        #endregion

        #region GetSelectedSourceTagCompass Method

        /// <summary>
        /// Get the currently selected compass source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Compass data source selected tag, usually source name and address together.</returns>
        public string GetSelectedSourceTagCompass()
        {
            string tag = _dataSourceManager.GetSelectedDataSourceTag(Navico.Nmea2000.DataSources.Compass);
            LogIt(tag);
            return (ChooseSelectedText(tag));
        }

        #endregion

        #region GetSelectedSourceCompass Method

        /// <summary>
        /// Get the currently selected compass source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Compass data source selected key, usually source address.</returns>
        public string GetSelectedSourceCompass()
        {
            string key = _dataSourceManager.GetSelectedDataSource(Navico.Nmea2000.DataSources.Compass);
            LogIt(key);
            return (ChooseSelectedKey(key));
        }

        #endregion

        #region SetSelectedSourceCompass Method

        /// <summary>
        /// Set the selected compass source.
        /// </summary>
        /// <param name="prSelectedKey">Data source selected key, usually source address.</param>
        public void SetSelectedSourceCompass(string prSelectedKey)
        {
            // The placeholder key is not passed on, so choosing "None" in the UI leaves the
            // current source selection unchanged.
            if (prSelectedKey != INDEX_NO_DATA_SOURCES)
            {
                _dataSourceManager.SetSelectedDataSource(prSelectedKey, Navico.Nmea2000.DataSources.Compass);
            }
            LogIt(prSelectedKey);
        }

        #endregion

        #region DataSourcesChangedCompass Event

        /// <summary>
        /// Forwarded event when the ObdatraSourceSelection has changed the compass data source.
        /// Append the "On" to the method name to forward the event.
        /// Includes the interface.
        /// </summary>
        public event EventHandler DataSourcesChangedCompass;

        /// <summary>
        /// ReInvoke from the Async thread into the GUI thread.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void OnDataSourcesChangedCompass(object obj, EventArgs e)
        {
            // This runs on whatever thread raised the source-selection event. The handlers below
            // are invoked there directly, with no marshalling.
            OnDataSourcesChangedCompass();
        }

        /// <summary>
        /// Executes the DataSourcesChangedCompass event.
        /// </summary>
        private void OnDataSourcesChangedCompass()
        {
            LogIt();
            // Check that some listener has hooked in.
            if (DataSourcesChangedCompass != null)
            {
                DataSourcesChangedCompass(this, new EventArgs());
            }
        }

        #endregion

        #region GetDataSourcesWaterSpeed Method

        /// <summary>
        /// Get waterSpeed data source options. Two dimensional array of name
        /// value pairs: key, display_text.  Fill "None" if the size is zero.
        /// </summary>
        /// <returns>Array of data source devices for waterSpeed.</returns>
        public string[,] GetDataSourcesWaterSpeed()
        {
            string[,] devices = _dataSourceManager.GetDevicesWaterSpeed();

            int rows = devices.GetLength(0);
            if (rows <= UPPER_BOUND_THRESHOLD)
            {
                devices = new string[1, 2];
                devices[0, 0] = INDEX_NO_DATA_SOURCES;
                devices[0, 1] = TEXT_NO_DATA_SOURCES;
            }

            LogIt(TwoDArrayToString(devices));
            return (devices);
        }

        #endregion

        #region GetSelectedSourceTagWaterSpeed Method

        /// <summary>
        /// Get the currently selected waterSpeed source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>WaterSpeed data source selected tag, usually source name and address together.</returns>
        public string GetSelectedSourceTagWaterSpeed()
        {
            string tag = _dataSourceManager.GetSelectedDataSourceTag(Navico.Nmea2000.DataSources.WaterSpeed);
            LogIt(tag);
            return (ChooseSelectedText(tag));
        }

        #endregion

        #region GetSelectedSourceWaterSpeed Method

        /// <summary>
        /// Get the currently selected waterSpeed source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>WaterSpeed data source selected key, usually source address.</returns>
        public string GetSelectedSourceWaterSpeed()
        {
            string key = _dataSourceManager.GetSelectedDataSource(Navico.Nmea2000.DataSources.WaterSpeed);
            LogIt(key);
            return (ChooseSelectedKey(key));
        }

        #endregion

        #region SetSelectedSourceWaterSpeed Method

        /// <summary>
        /// Set the selected waterSpeed source.
        /// </summary>
        /// <param name="prSelectedKey">Data source selected key, usually source address.</param>
        public void SetSelectedSourceWaterSpeed(string prSelectedKey)
        {
            if (prSelectedKey != INDEX_NO_DATA_SOURCES)
            {
                _dataSourceManager.SetSelectedDataSource(prSelectedKey, Navico.Nmea2000.DataSources.WaterSpeed);
            }
            LogIt(prSelectedKey);
        }

        #endregion

        #region DataSourcesChangedWaterSpeed Event

        /// <summary>
        /// Forwarded event when the ObdatraSourceSelection has changed the waterSpeed data source.
        /// Append the "On" to the method name to forward the event.
        /// Includes the interface.
        /// </summary>
        public event EventHandler DataSourcesChangedWaterSpeed;


        #endregion

        #region OnDataSourcesChangedWaterSpeed Method

        /// <summary>
        /// ReInvoke from the Async thread into the GUI thread.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void OnDataSourcesChangedWaterSpeed(object obj, EventArgs e)
        {
            OnDataSourcesChangedWaterSpeed();
        }

        /// <summary>
        /// Executes the DataSourcesChangedWaterSpeed event.
        /// </summary>
        private void OnDataSourcesChangedWaterSpeed()
        {
            LogIt();
            // Check that some listener has hooked in.
            if (DataSourcesChangedWaterSpeed != null)
            {
                DataSourcesChangedWaterSpeed(this, new EventArgs());
            }
        }

        #endregion

        #region GetDataSourcesPosition Method

        /// <summary>
        /// Get position data source options. Two dimensional array of name
        /// value pairs: key, display_text.  Fill "None" if the size is zero.
        /// </summary>
        /// <returns>Array of data source devices for position.</returns>
        public string[,] GetDataSourcesPosition()
        {
            string[,] devices = _dataSourceManager.GetDevicesPosition();

            int rows = devices.GetLength(0);
            if (rows <= UPPER_BOUND_THRESHOLD)
            {
                devices = new string[1, 2];
                devices[0, 0] = INDEX_NO_DATA_SOURCES;
                devices[0, 1] = TEXT_NO_DATA_SOURCES;
            }

            LogIt(TwoDArrayToString(devices));
            return (devices);
        }

        #endregion

        #region GetSelectedSourceTagPosition Method

        /// <summary>
        /// Get the currently selected position source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Position data source selected tag, usually source name and address together.</returns>
        public string GetSelectedSourceTagPosition()
        {
            string tag = _dataSourceManager.GetSelectedDataSourceTag(Navico.Nmea2000.DataSources.Position);
            LogIt(tag);
            return (ChooseSelectedText(tag));
        }

        #endregion

        #region GetSelectedSourcePosition Method

        /// <summary>
        /// Get the currently selected position source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Position data source selected key, usually source address.</returns>
        public string GetSelectedSourcePosition()
        {
            string key = _dataSourceManager.GetSelectedDataSource(Navico.Nmea2000.DataSources.Position);
            LogIt(key);
            return (ChooseSelectedKey(key));
        }

        #endregion

        #region SetSelectedSourcePosition Method

        /// <summary>
        /// Set the selected position source.
        /// </summary>
        /// <param name="prSelectedKey">Data source selected key, usually source address.</param>
        public void SetSelectedSourcePosition(string prSelectedKey)
        {
            if (prSelectedKey != INDEX_NO_DATA_SOURCES)
            {
                _dataSourceManager.SetSelectedDataSource(prSelectedKey, Navico.Nmea2000.DataSources.Position);
            }
            LogIt(prSelectedKey);
        }

        #endregion

        #region DataSourcesChangedPosition Event

        /// <summary>
        /// Forwarded event when the ObdatraSourceSelection has changed the position data source.
        /// Append the "On" to the method name to forward the event.
        /// Includes the interface.
        /// </summary>
        public event EventHandler DataSourcesChangedPosition;

        /// <summary>
        /// ReInvoke from the Async thread into the GUI thread.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void OnDataSourcesChangedPosition(object obj, EventArgs e)
        {
            OnDataSourcesChangedPosition();
        }

        /// <summary>
        /// Executes the DataSourcesChangedPosition event.
        /// </summary>
        private void OnDataSourcesChangedPosition()
        {
            LogIt();
            // Check that some listener has hooked in.
            if (DataSourcesChangedPosition != null)
            {
                DataSourcesChangedPosition(this, new EventArgs());
            }
        }

        #endregion

        #region GetDataSourcesWindApparent Method

        /// <summary>
        /// Get windApparent data source options. Two dimensional array of name
        /// value pairs: key, display_text.  Fill "None" if the size is zero.
        /// </summary>
        /// <returns>Array of data source devices for windApparent.</returns>
        public string[,] GetDataSourcesWindApparent()
        {
            string[,] devices = _dataSourceManager.GetDevicesWindApparent();

            int rows = devices.GetLength(0);
            if (rows <= UPPER_BOUND_THRESHOLD)
            {
                devices = new string[1, 2];
                devices[0, 0] = INDEX_NO_DATA_SOURCES;
                devices[0, 1] = TEXT_NO_DATA_SOURCES;
            }

            LogIt(TwoDArrayToString(devices));
            return (devices);
        }

        #endregion

        #region GetSelectedSourceTagWindApparent Method

        /// <summary>
        /// Get the currently selected windApparent source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>WindApparent data source selected tag, usually source name and address together.</returns>
        public string GetSelectedSourceTagWindApparent()
        {
            string tag = _dataSourceManager.GetSelectedDataSourceTag(Navico.Nmea2000.DataSources.WindApparent);
            LogIt(tag);
            return (ChooseSelectedText(tag));
        }

        #endregion

        #region GetSelectedSourceWindApparent Method

        /// <summary>
        /// Get the currently selected windApparent source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>WindApparent data source selected key, usually source address.</returns>
        public string GetSelectedSourceWindApparent()
        {
            string key = _dataSourceManager.GetSelectedDataSource(Navico.Nmea2000.DataSources.WindApparent);
            LogIt(key);
            return (ChooseSelectedKey(key));
        }

        #endregion

        #region SetSelectedSourceWindApparent Method

        /// <summary>
        /// Set the selected windApparent source.
        /// </summary>
        /// <param name="prSelectedKey">Data source selected key, usually source address.</param>
        public void SetSelectedSourceWindApparent(string prSelectedKey)
        {
            if (prSelectedKey != INDEX_NO_DATA_SOURCES)
            {
                _dataSourceManager.SetSelectedDataSource(prSelectedKey, Navico.Nmea2000.DataSources.WindApparent);
            }
            LogIt(prSelectedKey);
        }

        #endregion

        #region DataSourcesChangedWindApparent Event

        /// <summary>
        /// Forwarded event when the ObdatraSourceSelection has changed the windApparent data source.
        /// Append the "On" to the method name to forward the event.
        /// Includes the interface.
        /// </summary>
        public event EventHandler DataSourcesChangedWindApparent;

        /// <summary>
        /// ReInvoke from the Async thread into the GUI thread.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void OnDataSourcesChangedWindApparent(object obj, EventArgs e)
        {
            OnDataSourcesChangedWindApparent();
        }

        /// <summary>
        /// Executes the DataSourcesChangedWindApparent event.
        /// </summary>
        private void OnDataSourcesChangedWindApparent()
        {
            LogIt();
            // Check that some listener has hooked in.
            if (DataSourcesChangedWindApparent != null)
            {
                DataSourcesChangedWindApparent(this, new EventArgs());
            }
        }

        #endregion

        #region GetDataSourcesWindCalculated Method

        /// <summary>
        /// Get windCalculated data source options. Two dimensional array of name
        /// value pairs: key, display_text.  Fill "None" if the size is zero.
        /// </summary>
        /// <returns>Array of data source devices for windCalculated.</returns>
        public string[,] GetDataSourcesWindCalculated()
        {
            string[,] devices = _dataSourceManager.GetDevicesWindCalculated();

            int rows = devices.GetLength(0);
            if (rows <= UPPER_BOUND_THRESHOLD)
            {
                devices = new string[1, 2];
                devices[0, 0] = INDEX_NO_DATA_SOURCES;
                devices[0, 1] = TEXT_NO_DATA_SOURCES;
            }

            LogIt(TwoDArrayToString(devices));
            return (devices);
        }

        #endregion

        #region GetSelectedSourceTagWindCalculated Method

        /// <summary>
        /// Get the currently selected windCalculated source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>WindCalculated data source selected tag, usually source name and address together.</returns>
        public string GetSelectedSourceTagWindCalculated()
        {
            string tag = _dataSourceManager.GetSelectedDataSourceTag(Navico.Nmea2000.DataSources.WindCalculated);
            LogIt(tag);
            return (ChooseSelectedText(tag));
        }

        #endregion

        #region GetSelectedSourceWindCalculated Method

        /// <summary>
        /// Get the currently selected windCalculated source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>WindCalculated data source selected key, usually source address.</returns>
        public string GetSelectedSourceWindCalculated()
        {
            string key = _dataSourceManager.GetSelectedDataSource(Navico.Nmea2000.DataSources.WindCalculated);
            LogIt(key);
            return (ChooseSelectedKey(key));
        }

        #endregion

        #region SetSelectedSourceWindCalculated Method

        /// <summary>
        /// Set the selected windCalculated source.
        /// </summary>
        /// <param name="prSelectedKey">Data source selected key, usually source address.</param>
        public void SetSelectedSourceWindCalculated(string prSelectedKey)
        {
            if (prSelectedKey != INDEX_NO_DATA_SOURCES)
            {
                _dataSourceManager.SetSelectedDataSource(prSelectedKey, Navico.Nmea2000.DataSources.WindCalculated);
            }
            LogIt(prSelectedKey);
        }

        #endregion

        #region DataSourcesChangedWindCalculated Event

        /// <summary>
        /// Forwarded event when the ObdatraSourceSelection has changed the windCalculated data source.
        /// Append the "On" to the method name to forward the event.
        /// Includes the interface.
        /// </summary>
        public event EventHandler DataSourcesChangedWindCalculated;

        /// <summary>
        /// ReInvoke from the Async thread into the GUI thread.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void OnDataSourcesChangedWindCalculated(object obj, EventArgs e)
        {
            OnDataSourcesChangedWindCalculated();
        }

        /// <summary>
        /// Executes the DataSourcesChangedWindCalculated event.
        /// </summary>
        private void OnDataSourcesChangedWindCalculated()
        {
            LogIt();
            // Check that some listener has hooked in.
            if (DataSourcesChangedWindCalculated != null)
            {
                DataSourcesChangedWindCalculated(this, new EventArgs());
            }
        }

        #endregion

        #region GetDataSourcesDepth Method

        /// <summary>
        /// Get depth data source options. Two dimensional array of name
        /// value pairs: key, display_text.  Fill "None" if the size is zero.
        /// </summary>
        /// <returns>Array of data source devices for depth.</returns>
        public string[,] GetDataSourcesDepth()
        {
            string[,] devices = _dataSourceManager.GetDevicesDepth();

            int rows = devices.GetLength(0);
            if (rows <= UPPER_BOUND_THRESHOLD)
            {
                devices = new string[1, 2];
                devices[0, 0] = INDEX_NO_DATA_SOURCES;
                devices[0, 1] = TEXT_NO_DATA_SOURCES;
            }

            LogIt(TwoDArrayToString(devices));
            return (devices);
        }

        #endregion

        #region GetSelectedSourceTagDepth Method

        /// <summary>
        /// Get the currently selected depth source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Depth data source selected tag, usually source name and address together.</returns>
        public string GetSelectedSourceTagDepth()
        {
            string tag = _dataSourceManager.GetSelectedDataSourceTag(Navico.Nmea2000.DataSources.Depth);
            LogIt(tag);
            return (ChooseSelectedText(tag));
        }

        #endregion

        #region GetSelectedSourceDepth Method

        /// <summary>
        /// Get the currently selected depth source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Depth data source selected key, usually source address.</returns>
        public string GetSelectedSourceDepth()
        {
            string key = _dataSourceManager.GetSelectedDataSource(Navico.Nmea2000.DataSources.Depth);
            LogIt(key);
            return (ChooseSelectedKey(key));
        }

        #endregion

        #region SetSelectedSourceDepth Method

        /// <summary>
        /// Set the selected depth source.
        /// </summary>
        /// <param name="prSelectedKey">Data source selected key, usually source address.</param>
        public void SetSelectedSourceDepth(string prSelectedKey)
        {
            if (prSelectedKey != INDEX_NO_DATA_SOURCES)
            {
                _dataSourceManager.SetSelectedDataSource(prSelectedKey, Navico.Nmea2000.DataSources.Depth);
            }
            LogIt(prSelectedKey);
        }

        #endregion

        #region DataSourcesChangedDepth Event

        /// <summary>
        /// Forwarded event when the ObdatraSourceSelection has changed the depth data source.
        /// Append the "On" to the method name to forward the event.
        /// Includes the interface.
        /// </summary>
        public event EventHandler DataSourcesChangedDepth;

        /// <summary>
        /// ReInvoke from the Async thread into the GUI thread.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void OnDataSourcesChangedDepth(object obj, EventArgs e)
        {
            OnDataSourcesChangedDepth();
        }

        /// <summary>
        /// Executes the DataSourcesChangedDepth event.
        /// </summary>
        private void OnDataSourcesChangedDepth()
        {
            LogIt();
            // Check that some listener has hooked in.
            if (DataSourcesChangedDepth != null)
            {
                DataSourcesChangedDepth(this, new EventArgs());
            }
        }

        #endregion

        #region GetDataSourcesTemperature Method

        /// <summary>
        /// Get temperature data source options. Two dimensional array of name
        /// value pairs: key, display_text.  Fill "None" if the size is zero.
        /// </summary>
        /// <returns>Array of data source devices for temperature.</returns>
        public string[,] GetDataSourcesTemperature()
        {
            string[,] devices = _dataSourceManager.GetDevicesTemperature();

            int rows = devices.GetLength(0);
            if (rows <= UPPER_BOUND_THRESHOLD)
            {
                devices = new string[1, 2];
                devices[0, 0] = INDEX_NO_DATA_SOURCES;
                devices[0, 1] = TEXT_NO_DATA_SOURCES;
            }

            LogIt(TwoDArrayToString(devices));
            return (devices);
        }

        #endregion

        #region GetSelectedSourceTagTemperature Method

        /// <summary>
        /// Get the currently selected temperature source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Temperature data source selected tag, usually source name and address together.</returns>
        public string GetSelectedSourceTagTemperature()
        {
            string tag = _dataSourceManager.GetSelectedDataSourceTag(Navico.Nmea2000.DataSources.Temperatures);
            LogIt(tag);
            return (ChooseSelectedText(tag));
        }

        #endregion

        #region GetSelectedSourceTemperature Method

        /// <summary>
        /// Get the currently selected temperature source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Temperature data source selected key, usually source address.</returns>
        public string GetSelectedSourceTemperature()
        {
            string key = _dataSourceManager.GetSelectedDataSource(Navico.Nmea2000.DataSources.Temperatures);
            LogIt(key);
            return (ChooseSelectedKey(key));
        }

        #endregion

        #region SetSelectedSourceTemperature Method

        /// <summary>
        /// Set the selected temperature source.
        /// </summary>
        /// <param name="prSelectedKey">Data source selected key, usually source address.</param>
        public void SetSelectedSourceTemperature(string prSelectedKey)
        {
            if (prSelectedKey != INDEX_NO_DATA_SOURCES)
            {
                _dataSourceManager.SetSelectedDataSource(prSelectedKey, Navico.Nmea2000.DataSources.Temperatures);
            }
            LogIt(prSelectedKey);
        }

        #endregion

        #region DataSourcesChangedTemperature Event

        /// <summary>
        /// Forwarded event when the ObdatraSourceSelection has changed the temperature data source.
        /// Append the "On" to the method name to forward the event.
        /// Includes the interface.
        /// </summary>
        public event EventHandler DataSourcesChangedTemperature;

        /// <summary>
        /// ReInvoke from the Async thread into the GUI thread.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void OnDataSourcesChangedTemperature(object obj, EventArgs e)
        {
            OnDataSourcesChangedTemperature();
        }

        /// <summary>
        /// Executes the DataSourcesChangedTemperature event.
        /// </summary>
        private void OnDataSourcesChangedTemperature()
        {
            LogIt();
            // Check that some listener has hooked in.
            if (DataSourcesChangedTemperature != null)
            {
                DataSourcesChangedTemperature(this, new EventArgs());
            }
        }

        #endregion

        #region GetDataSourcesEnvironment Method

        /// <summary>
        /// Get environment data source options. Two dimensional array of name
        /// value pairs: key, display_text.  Fill "None" if the size is zero.
        /// </summary>
        /// <returns>Array of data source devices for environment.</returns>
        public string[,] GetDataSourcesEnvironment()
        {
            string[,] devices = _dataSourceManager.GetDevicesEnvironment();

            int rows = devices.GetLength(0);
            if (rows <= UPPER_BOUND_THRESHOLD)
            {
                devices = new string[1, 2];
                devices[0, 0] = INDEX_NO_DATA_SOURCES;
                devices[0, 1] = TEXT_NO_DATA_SOURCES;
            }

            LogIt(TwoDArrayToString(devices));
            return (devices);
        }

        #endregion

        #region GetSelectedSourceTagEnvironment Method

        /// <summary>
        /// Get the currently selected environment source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Environment data source selected tag, usually source name and address together.</returns>
        public string GetSelectedSourceTagEnvironment()
        {
            string tag = _dataSourceManager.GetSelectedDataSourceTag(Navico.Nmea2000.DataSources.Environment);
            LogIt(tag);
            return (ChooseSelectedText(tag));
        }

        #endregion

        #region GetSelectedSourceEnvironment Method

        /// <summary>
        /// Get the currently selected environment source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>Environment data source selected key, usually source address.</returns>
        public string GetSelectedSourceEnvironment()
        {
            string key = _dataSourceManager.GetSelectedDataSource(Navico.Nmea2000.DataSources.Environment);
            LogIt(key);
            return (ChooseSelectedKey(key));
        }

        #endregion

        #region SetSelectedSourceEnvironment Method

        /// <summary>
        /// Set the selected environment source.
        /// </summary>
        /// <param name="prSelectedKey">Data source selected key, usually source address.</param>
        public void SetSelectedSourceEnvironment(string prSelectedKey)
        {
            if (prSelectedKey != INDEX_NO_DATA_SOURCES)
            {
                _dataSourceManager.SetSelectedDataSource(prSelectedKey, Navico.Nmea2000.DataSources.Environment);
            }
            LogIt(prSelectedKey);
        }

        #endregion

        #region DataSourcesChangedEnvironment Event

        /// <summary>
        /// Forwarded event when the ObdatraSourceSelection has changed the environment data source.
        /// Append the "On" to the method name to forward the event.
        /// Includes the interface.
        /// </summary>
        public event EventHandler DataSourcesChangedEnvironment;

        /// <summary>
        /// ReInvoke from the Async thread into the GUI thread.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void OnDataSourcesChangedEnvironment(object obj, EventArgs e)
        {
            OnDataSourcesChangedEnvironment();
        }

        /// <summary>
        /// Executes the DataSourcesChangedEnvironment event.
        /// </summary>
        private void OnDataSourcesChangedEnvironment()
        {
            LogIt();
            // Check that some listener has hooked in.
            if (DataSourcesChangedEnvironment != null)
            {
                DataSourcesChangedEnvironment(this, new EventArgs());
            }
        }

        #endregion

        #region GetDataSourcesDistanceLog Method

        /// <summary>
        /// Get distanceLog data source options. Two dimensional array of name
        /// value pairs: key, display_text.  Fill "None" if the size is zero.
        /// </summary>
        /// <returns>Array of data source devices for distanceLog.</returns>
        public string[,] GetDataSourcesDistanceLog()
        {
            string[,] devices = _dataSourceManager.GetDevicesDistanceLog();

            int rows = devices.GetLength(0);
            if (rows <= UPPER_BOUND_THRESHOLD)
            {
                devices = new string[1, 2];
                devices[0, 0] = INDEX_NO_DATA_SOURCES;
                devices[0, 1] = TEXT_NO_DATA_SOURCES;
            }

            LogIt(TwoDArrayToString(devices));
            return (devices);
        }

        #endregion

        #region GetSelectedSourceTagDistanceLog Method

        /// <summary>
        /// Get the currently selected distanceLog source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>DistanceLog data source selected tag, usually source name and address together.</returns>
        public string GetSelectedSourceTagDistanceLog()
        {
            string tag = _dataSourceManager.GetSelectedDataSourceTag(Navico.Nmea2000.DataSources.DistanceLog);
            LogIt(tag);
            return (ChooseSelectedText(tag));
        }

        #endregion

        #region GetSelectedSourceDistanceLog Method

        /// <summary>
        /// Get the currently selected distanceLog source.
        /// If none is selected, then use the default (only 1 or Primary).
        /// If the selected doesn't exist, fallback to the Secondary.
        /// </summary>
        /// <returns>DistanceLog data source selected key, usually source address.</returns>
        public string GetSelectedSourceDistanceLog()
        {
            string key = _dataSourceManager.GetSelectedDataSource(Navico.Nmea2000.DataSources.DistanceLog);
            LogIt(key);
            return (ChooseSelectedKey(key));
        }

        #endregion

        #region SetSelectedSourceDistanceLog Method

        /// <summary>
        /// Set the selected distanceLog source.
        /// </summary>
        /// <param name="prSelectedKey">Data source selected key, usually source address.</param>
        public void SetSelectedSourceDistanceLog(string prSelectedKey)
        {
            if (prSelectedKey != INDEX_NO_DATA_SOURCES)
            {
                _dataSourceManager.SetSelectedDataSource(prSelectedKey, Navico.Nmea2000.DataSources.DistanceLog);
            }
            LogIt(prSelectedKey);
        }

        #endregion

        #region DataSourcesChangedDistanceLog Event

        /// <summary>
        /// Forwarded event when the ObdatraSourceSelection has changed the distanceLog data source.
        /// Append the "On" to the method name to forward the event.
        /// Includes the interface.
        /// </summary>
        public event EventHandler DataSourcesChangedDistanceLog;

        /// <summary>
        /// ReInvoke from the Async thread into the GUI thread.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void OnDataSourcesChangedDistanceLog(object obj, EventArgs e)
        {
            OnDataSourcesChangedDistanceLog();
        }

        /// <summary>
        /// Executes the DataSourcesChangedDistanceLog event.
        /// </summary>
        private void OnDataSourcesChangedDistanceLog()
        {
            LogIt();
            // Check that some listener has hooked in.
            if (DataSourcesChangedDistanceLog != null)
            {
                DataSourcesChangedDistanceLog(this, new EventArgs());
            }
        }

        #endregion


        #region GetSimNetDeviceInstanceID Method

        /// <summary>
        /// Get the SimNet device Instance ID.
        /// </summary>
        /// <returns>SimNet device Instance ID.</returns>
        public string GetSimNetDeviceInstanceID()
        {
            return (SimNetDllImport.ubGetSimNetDevInstance().ToString());
        }

        #endregion

        #region SetSimNetDeviceInstanceID Method

        /// <summary>
        /// Set the SimNet device Instance ID.
        /// </summary>
        /// <param name="prID">SimNet device Instance ID.</param>
        public void SetSimNetDeviceInstanceID(string prID)
        {
            byte id;
            // Only text that parses as 0 to 255 is applied. Anything else is ignored without
            // notice.
            if (byte.TryParse(prID, out id))
            {
                SimNetDllImport.SetSimNetDevInstance(id);
            }
        }

        #endregion

        #region ChooseSelectedKey Method

        /// <summary>
        /// Return the key, unless it is null.
        /// Because storing null to the config file will be an error.
        /// </summary>
        /// <param name="prKey">Key, usually address.</param>
        /// <returns>Key with tested for null.</returns>
        private string ChooseSelectedKey(string prKey)
        {
            // Only the empty string becomes the placeholder key. A null key is returned as null.
            if (prKey == string.Empty)
            {
                return INDEX_NO_DATA_SOURCES;
            }
            return prKey;
        }

        #endregion

        #region ChooseSelectedText Method

        /// <summary>
        /// Return the text for key, unless the key is null.
        /// </summary>
        /// <param name="prKey">Key, usually address.</param>
        /// <returns>Text for key if not null.</returns>
        private string ChooseSelectedText(string prKey)
        {
            // Only the empty string becomes the translated "None". A null tag is returned as null.
            if (prKey == string.Empty)
            {
                return TEXT_NO_DATA_SOURCES;
            }
            return prKey;
        }

        #endregion

        #region TwoDArrayToString Method

        /// <summary>
        /// Convert a two dimentional array to a string.
        /// Used for debugging, by inspecting values with a break point.
        /// </summary>
        /// <param name="pr2DArray">The 2-D array to convert.</param>
        /// <returns>String of array with spaces and CRs.</returns>
        private string TwoDArrayToString(string[,] pr2DArray)
        {
            string value = string.Empty;
            int nRowUBound = pr2DArray.GetLength(0);
            // GetLength is a count, not an upper bound, so the loops use strict less-than.
            int nColUBound = pr2DArray.GetLength(1);

            for (int r = 0; r < nRowUBound; r++)
            {
                for (int c = 0; c < nColUBound; c++)
                {
                    // Every cell is followed by a space and every row by "\n", including the last.
                    value += pr2DArray[r, c] + " ";
                }
                value += "\n";
            }
            return value;
        }

        #endregion

        #region LogIt Method

        /// <summary>
        /// Log the name of the calling method.
        /// </summary>
        private void LogIt()
        {
            StackTrace st = new StackTrace();
            // Frame 1 is the direct caller. LogIt must be called straight from the method whose
            // name should be logged, and inlining by the JIT can change which name shows.
            StackFrame sf = st.GetFrame(1);
            MethodBase currentMethodName = sf.GetMethod();
            _traceLogFilterDataSources.WriteLine(TraceLevel.Verbose, currentMethodName.Name);
        }

        /// <summary>
        /// Log the name of the calling method along with a message.
        /// </summary>
        /// <param name="prMessage">Message along with the caller method name.</param>
        private void LogIt(string prMessage)
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);
            MethodBase currentMethodName = sf.GetMethod();
            _traceLogFilterDataSources.WriteLine(TraceLevel.Verbose, currentMethodName.Name + "\n"
                + prMessage);
        }

        #endregion

        #region GetSettingFromObject Method

        /// <summary>
        /// Get an object attribute by name.
        /// </summary>
        /// <param name="prObjectOfInterest">Object instance.</param>
        /// <param name="prAttributeName">Attribute name.</param>
        /// <returns>Attribute value.</returns>
        private object GetSettingFromObject(object prObjectOfInterest, string prAttributeName)
        {
            PropertyInfo info = null;
            try
            {
                // Looks up a public instance property on the runtime type, so the name must match
                // exactly, including case.
                info = prObjectOfInterest.GetType().GetProperty(prAttributeName);

                if (info == null)
                {
                    // On a missing property a plain new object is returned instead of null.
                    // Callers that unbox to sbyte or uint then get an InvalidCastException.
                    return new object();
                }

                return info.GetValue(prObjectOfInterest, null);
            }

            catch (Exception)
            {
            }
            // A property whose read fails, such as on a device error, gives its type's default
            // value, so callers that unbox it read 0.
            if (info != null && info.PropertyType.IsValueType)
            {
                return Activator.CreateInstance(info.PropertyType);
            }
            return new object();
        }

        #endregion

        #region ApplySettingToObject Method

        /// <summary>
        /// Set an attribute on an object.
        /// </summary>
        /// <param name="objectOfInterest">Object instance.</param>
        /// <param name="AttributeName">Attribute name.</param>
        /// <param name="AttributeValue">Attribute value.</param>
        private void ApplySettingToObject(object objectOfInterest, string AttributeName, string AttributeValue)
        {
            try
            {
                PropertyInfo info = objectOfInterest.GetType().GetProperty(AttributeName);

                if (info == null)
                {
                    return;
                }

                // Empty or null values are ignored, so a setting cannot be cleared through this
                // path.
                if (AttributeValue == string.Empty || AttributeValue == null)
                {
                    return;
                }

                // A null result means the type is unsupported or parsing failed. Such a value is
                // dropped rather than written.
                object propertyValue = this.ConvertPropFromString(AttributeValue, info.PropertyType);
                if (propertyValue != null)
                {
                    if (info.CanWrite)
                    {
                        // Exceptions from the property setter, including device errors, are caught
                        // and discarded below.
                        info.SetValue(objectOfInterest, propertyValue, null);
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region ConvertPropFromString Method

        /// <summary>
        /// Convert any string value to the appropriate property for reflection.
        /// </summary>
        /// <param name="propValue"> Value of the property to set </param>
        /// <param name="objectType"> Type of the property </param>
        /// <returns> Object of type 'objectType' containing 'propValue'. </returns>
        private object ConvertPropFromString(string propValue, Type objectType)
        {
            try
            {
                // Parsing uses the current culture, so a value like "1.5" for double or float
                // depends on the decimal separator. Integer parses throw on out-of-range text, for
                // example "200" for sbyte, which is published and then returns null.
                if (objectType == typeof(object))
                {
                    return propValue;
                }
                if (objectType == typeof(string))
                {
                    return propValue;
                }
                if (objectType == typeof(bool))
                {
                    return bool.Parse(propValue);
                }
                if (objectType == typeof(byte[]))
                {
                    return Convert.FromBase64String(propValue);
                }
                if (objectType == typeof(char))
                {
                    return char.Parse(propValue);
                }
                if (objectType == typeof(ushort))
                {
                    return ushort.Parse(propValue);
                }
                if (objectType == typeof(uint))
                {
                    return uint.Parse(propValue);
                }
                if (objectType == typeof(int))
                {
                    return int.Parse(propValue);
                }
                if (objectType == typeof(short))
                {
                    return short.Parse(propValue);
                }
                if (objectType == typeof(long))
                {
                    return long.Parse(propValue);
                }

                if (objectType == typeof(double))
                {
                    return double.Parse(propValue);
                }
                if (objectType == typeof(float))
                {
                    return float.Parse(propValue);
                }
                if (objectType == typeof(byte))
                {
                    return byte.Parse(propValue);
                }
                if (objectType == typeof(sbyte))
                {
                    return sbyte.Parse(propValue);
                }
                if (objectType == typeof(Uri))
                {
                    // ApplySettingToObject has already rejected empty strings, so through that
                    // path this branch always builds a Uri.
                    return ((String.Empty == propValue) ? null : new Uri(propValue));
                }
                if (objectType.IsEnum)
                {
                    // Enum names are matched case-insensitively. Numeric text is also accepted by
                    // Enum.Parse.
                    return Enum.Parse(objectType, propValue, true);
                }
                if (objectType == typeof(string[]))
                {
                    // Split on commas with no trimming, so "a, b" gives "a" and " b".
                    return (propValue.Split(','));
                }
            }
            catch (Exception exception)
            {
                // Conversion failures are published and not rethrown. The caller sees only the
                // null result.
                ExceptionManager.Publish(exception);
            }
            return null;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Delegate used to marshal data source change notifications onto the GUI thread.
        /// </summary>
        private delegate void DataSourcesChangedDelegate(object obj, EventArgs args);

        /// <summary>
        /// Delegate used to marshal data source selection progress onto the GUI thread.
        /// </summary>
        private delegate void DataSourcesSelectionProgressDelegate(object obj, ProgressChangedEventArgs e);

        #endregion

    }
}
