/*
 * Holds configuration and live readings as plain notifying state with no logic of its own.
 * MainWindowViewModel carries a device name, a start flag, a script type byte and two BaseInfo
 * objects, one under DevBaseInfo and one under PCBaseInfo. Each BaseInfo carries the full settings
 * set plus a collection of ScriptInfo entries. Every setter stores the value first and then raises
 * PropertyChanged with the property's name as a string literal, with no equality check and no
 * range validation. Change notices do not bubble: editing a field inside DevBaseInfo raises the
 * event on that BaseInfo only, and the view model raises its own event only when a whole BaseInfo
 * is swapped in, so listeners on nested values must subscribe to the inner object and resubscribe
 * after it is replaced.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ConfigurationManagement
{
    /// <summary>
    /// The two BaseInfo properties are independent instances of the same settings shape, so a
    /// change to one is not seen in the other unless code copies it across field by field.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Invoked synchronously from each setter after the backing field is written, so handlers
        /// already see the new value; if a handler throws, the field keeps the new value and the
        /// exception leaves the setter. With no subscribers, the null-conditional call skips the
        /// raise.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private String devName;
        /// <summary>
        /// The literal "DevName" must stay identical to the property name; renaming the property
        /// without editing the string leaves listeners waiting on a name that is never raised. The
        /// same rule holds for every setter in these classes.
        /// </summary>
        public String DevName { get => devName; set { devName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DevName"));  } }
        /// <summary>
        /// Starts as true, unlike the other Boolean fields here, so a fresh view model reports
        /// IsNoStart as true before any setter runs.
        /// </summary>
        private bool isNoStart = true;
        public bool IsNoStart { get => isNoStart; set { isNoStart = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsNoStart")); } }

        private byte scriptStrType;
        /// <summary>
        /// A byte with no checked range: any value from 0 to 255 is stored and announced, and which
        /// values mean something is decided by whoever reads it.
        /// </summary>
        public byte ScriptStrType { get => scriptStrType; set { scriptStrType = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScriptStrType")); } }


        /// <summary>
        /// Created eagerly so DevBaseInfo is non-null from construction; the setter accepts null,
        /// after which any reader that dereferences it throws a NullReferenceException.
        /// </summary>
        private BaseInfo devBaseInfo = new BaseInfo();
        public BaseInfo DevBaseInfo { get => devBaseInfo; set { devBaseInfo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DevBaseInfo")); } }

        /// <summary>
        /// A separate instance from devBaseInfo; assigning PCBaseInfo = DevBaseInfo would make both
        /// properties share one object, so later edits through either would show in both.
        /// </summary>
        private BaseInfo pcBaseInfo = new BaseInfo();
        public BaseInfo PCBaseInfo { get => pcBaseInfo; set { pcBaseInfo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PCBaseInfo")); } }

        /// <summary>
        /// Empty because every default comes from a field initializer, and those run before this
        /// body.
        /// </summary>
        public MainWindowViewModel()
        {
        }
    }

    /// <summary>
    /// Flat settings record whose properties all follow the same store-then-notify pattern; it does
    /// no parsing or formatting of its own between its string, byte, Int32 and Single fields.
    /// </summary>
    public class BaseInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for this object's own properties only; a change inside a ScriptInfo held in
        /// ScriptInfoList is raised on that ScriptInfo, not here.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// String settings default to null, not empty, until first assigned, so readers that format
        /// or parse them must handle null.
        /// </summary>
        private String shortAddr;
        public String ShortAddr { get => shortAddr; set { shortAddr = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShortAddr")); } }
        private String longAddr;
        public String LongAddr { get => longAddr; set { longAddr = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LongAddr")); } }
        private String appEui;
        public String AppEui { get => appEui; set { appEui = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AppEui")); } }
        private String appKey;
        public String AppKey { get => appKey; set { appKey = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AppKey")); } }
        private String appSkey;
        public String AppSkey { get => appSkey; set { appSkey = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AppSkey")); } }
        private String nwkSkey;
        public String NwkSkey { get => nwkSkey; set { nwkSkey = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NwkSkey")); } }
        /// <summary>
        /// Byte-typed options accept any value from 0 to 255 without checking; the meaning of each
        /// number is not defined in this class.
        /// </summary>
        private byte connectType;
        public byte ConnectType { get => connectType; set { connectType = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ConnectType")); } }
        private byte devClass;
        public byte DevClass { get => devClass; set { devClass = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DevClass")); } }
        private byte ack;
        public byte Ack { get => ack; set { ack = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Ack")); } }
        private byte adr;
        public byte ADR { get => adr; set { adr = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ADR")); } }
        /// <summary>
        /// Int32 settings default to 0, and nothing here enforces an order between StartFreq and
        /// EndFreq or any sign on either.
        /// </summary>
        private Int32 startFreq;
        public Int32 StartFreq { get => startFreq; set { startFreq = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StartFreq")); } }
        private Int32 endFreq;
        public Int32 EndFreq { get => endFreq; set { endFreq = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EndFreq")); } }
        private Int32 sf;
        public Int32 SF { get => sf; set { sf = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SF")); } }
        private Int32 sendFreq;
        public Int32 SendFreq { get => sendFreq; set { sendFreq = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SendFreq")); } }
        private Int32 reSend;
        public Int32 ReSend { get => reSend; set { reSend = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReSend")); } }
        private Int32 bt;
        public Int32 BT { get => bt; set { bt = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BT")); } }
        private Int32 dataBit;
        public Int32 DataBit { get => dataBit; set { dataBit = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DataBit")); } }
        private Int32 stopBit;
        public Int32 StopBit { get => stopBit; set { stopBit = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StopBit")); } }
        /// <summary>
        /// ParityBit is held as a string while the other serial fields are Int32, so its value is
        /// free text rather than a constrained choice.
        /// </summary>
        private String parityBit;
        public String ParityBit { get => parityBit; set { parityBit = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ParityBit")); } }
        private Int32 delay485;
        public Int32 Delay485 { get => delay485; set { delay485 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Delay485")); } }
        /// <summary>
        /// SendCycle and CollectCycle start at 10 instead of 0, so a new BaseInfo carries nonzero
        /// cycle values before any setter runs.
        /// </summary>
        private Int32 sendCycle = 10;
        public Int32 SendCycle { get => sendCycle; set { sendCycle = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SendCycle")); } }
        private Int32 collectCycle = 10;
        public Int32 CollectCycle { get => collectCycle; set { collectCycle = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CollectCycle")); } }

        /// <summary>
        /// Single fields hold single-precision floats, so a value like 0.1 is stored only
        /// approximately and exact equality comparisons after a round trip through text can fail.
        /// </summary>
        private Single maxTemp;
        public Single MaxTemp { get => maxTemp; set { maxTemp = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MaxTemp")); } }
        private Single minTemp;
        public Single MinTemp { get => minTemp; set { minTemp = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MinTemp")); } }
        /// <summary>
        /// KCal/BCal and KCal1/BCal1 are two independent pairs; setting one pair raises events only
        /// for its own names and leaves the other untouched.
        /// </summary>
        private Single kCal;
        public Single KCal { get => kCal; set { kCal = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("KCal")); } }
        private Single bCal;
        public Single BCal { get => bCal; set { bCal = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BCal")); } }
        private Single kCal1;
        public Single KCal1 { get => kCal1; set { kCal1 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("KCal1")); } }
        private Single bCal1;
        public Single BCal1 { get => bCal1; set { bCal1 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BCal1")); } }
        private Single maxHum;
        public Single MaxHum { get => maxHum; set { maxHum = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MaxHum")); } }
        private Single minHum;
        public Single MinHum { get => minHum; set { minHum = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MinHum")); } }
        private Single maxLight;
        public Single MaxLight { get => maxLight; set { maxLight = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MaxLight")); } }
        private Single minLight;
        public Single MinLight { get => minLight; set { minLight = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MinLight")); } }
        private Single maxPressure;
        public Single MaxPressure { get => maxPressure; set { maxPressure = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MaxPressure")); } }
        private Single minPressure;
        public Single MinPressure { get => minPressure; set { minPressure = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MinPressure")); } }
        /// <summary>
        /// Threshold values sit beside the Max and Min values with no check that a threshold lies
        /// between them.
        /// </summary>
        private Single thresholdPressure;
        public Single ThresholdPressure { get => thresholdPressure; set { thresholdPressure = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ThresholdPressure")); } }
        private Single thresholdLight;
        public Single ThresholdLight { get => thresholdLight; set { thresholdLight = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ThresholdLight")); } }
        private Single thresholdHum;
        public Single ThresholdHum { get => thresholdHum; set { thresholdHum = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ThresholdHum")); } }
        private Single thresholdTemp;
        public Single ThresholdTemp { get => thresholdTemp; set { thresholdTemp = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ThresholdTemp")); } }
        /// <summary>
        /// Real-time values use the same notifying setter as the configured limits, so each reading
        /// written here raises PropertyChanged even when it equals the previous one.
        /// </summary>
        private Single realTimePressure;
        public Single RealTimePressure { get => realTimePressure; set { realTimePressure = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RealTimePressure")); } }
        private Single realTimeLight;
        public Single RealTimeLight { get => realTimeLight; set { realTimeLight = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RealTimeLight")); } }
        private Single realTimeHum;
        public Single RealTimeHum { get => realTimeHum; set { realTimeHum = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RealTimeHum")); } }
        private Single realTimeTemp;
        public Single RealTimeTemp { get => realTimeTemp; set { realTimeTemp = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RealTimeTemp")); } }


        /// <summary>
        /// These property names start with lowercase rs232 and differ from their backing fields
        /// only in letter case; the notified strings match the property names, for example
        /// "rs232BT", not the field names.
        /// </summary>
        private Int32 rs232bt;
        public Int32 rs232BT { get => rs232bt; set { rs232bt = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("rs232BT")); } }
        private Int32 rs232dataBit;
        public Int32 rs232DataBit { get => rs232dataBit; set { rs232dataBit = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("rs232DataBit")); } }
        private Int32 rs232stopBit;
        public Int32 rs232StopBit { get => rs232stopBit; set { rs232stopBit = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("rs232StopBit")); } }
        private String rs232parityBit;
        public String rs232ParityBit { get => rs232parityBit; set { rs232parityBit = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("rs232ParityBit")); } }

        //script
        private ObservableCollection<ScriptInfo> scriptInfoList = new ObservableCollection<ScriptInfo>();
        /// <summary>
        /// Replacing the collection raises PropertyChanged; adding, removing or moving items does
        /// not, because those changes are reported by the ObservableCollection's own
        /// CollectionChanged event.
        /// </summary>
        public ObservableCollection<ScriptInfo> ScriptInfoList
        {
            get
            {
                return scriptInfoList;
            }
            set
            {
                // Accepts null, after which enumerating ScriptInfoList throws; handlers attached
                // to the old collection's CollectionChanged stay on that old instance and do not
                // follow the new one.
                scriptInfoList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScriptInfoList"));
            }
        }

        /// <summary>
        /// Kept next to ScriptInfoList with no link between them: assigning one never updates the
        /// other, so code that keeps them in step must set both.
        /// </summary>
        private String scriptInfoListStr;

        public String ScriptInfoListStr { get => scriptInfoListStr; set { scriptInfoListStr = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScriptInfoListStr")); } }


        //ADC1/ADC2/IO1/IO2
        private Int32 aDC1Time;
        /// <summary>
        /// Each ADC or IO channel pairs an Int32 value with a Boolean enable flag, defaulting to 0
        /// and false; the class does not tie them together, so a time can be set while its flag
        /// stays false.
        /// </summary>
        public Int32 ADC1Time { get => aDC1Time; set { aDC1Time = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ADC1Time")); } }
        private Boolean aDC1Enable;
        public Boolean ADC1Enable { get => aDC1Enable; set { aDC1Enable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ADC1Enable")); } }
        private Int32 aDC2Time;
        public Int32 ADC2Time { get => aDC2Time; set { aDC2Time = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ADC2Time")); } }
        private Boolean aDC2Enable;
        public Boolean ADC2Enable { get => aDC2Enable; set { aDC2Enable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ADC2Enable")); } }
        private Int32 io1InTime;
        public Int32 Io1InTime { get => io1InTime; set { io1InTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io1InTime")); } }
        private Boolean io1InEnable;
        public Boolean Io1InEnable { get => io1InEnable; set { io1InEnable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io1InEnable")); } }
        private Int32 io2InTime;
        public Int32 Io2InTime { get => io2InTime; set { io2InTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io2InTime")); } }
        private Boolean io2InEnable;
        public Boolean Io2InEnable { get => io2InEnable; set { io2InEnable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io2InEnable")); } }
        private Int32 io1OutTime;
        public Int32 Io1OutTime { get => io1OutTime; set { io1OutTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io1OutTime")); } }
        private Boolean io1OutEnable;
        public Boolean Io1OutEnable { get => io1OutEnable; set { io1OutEnable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io1OutEnable")); } }
        private Int32 io2OutTime;
        public Int32 Io2OutTime { get => io2OutTime; set { io2OutTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io2OutTime")); } }
        private Boolean io2OutEnable;
        public Boolean Io2OutEnable { get => io2OutEnable; set { io2OutEnable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io2OutEnable")); } }
        /// <summary>
        /// Any Int32 is accepted for Io1Level and Io2Level; no mapping to a fixed set of levels is
        /// made here.
        /// </summary>
        private Int32 io1Level;
        public Int32 Io1Level { get => io1Level; set { io1Level = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io1Level")); } }
        private Boolean io1LevelEnable;
        public Boolean Io1LevelEnable { get => io1LevelEnable; set { io1LevelEnable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io1LevelEnable")); } }
        private Int32 io2Level;
        public Int32 Io2Level { get => io2Level; set { io2Level = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io2Level")); } }
        private Boolean io2LevelEnable;
        public Boolean Io2LevelEnable { get => io2LevelEnable; set { io2LevelEnable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Io2LevelEnable")); } }
    }

    /// <summary>
    /// One script entry as held in BaseInfo.ScriptInfoList; editing a field here raises
    /// PropertyChanged on this entry only, not on the owning BaseInfo.
    /// </summary>
    public class ScriptInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private String scriptTitle;
        public String ScriptTitle { get => scriptTitle; set { scriptTitle = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScriptTitle")); } }
        private String scriptContent;
        public String ScriptContent { get => scriptContent; set { scriptContent = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScriptContent")); } }
        private Int32 scriptType;
        /// <summary>
        /// ScriptType and ScriptTime are unchecked Int32 values defaulting to 0, and ScriptEnable
        /// defaults to false, so a newly created entry starts disabled.
        /// </summary>
        public Int32 ScriptType { get => scriptType; set { scriptType = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScriptType")); } }
        private Int32 scriptTime;
        public Int32 ScriptTime { get => scriptTime; set { scriptTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScriptTime")); } }
        private Boolean scriptEnable;
        public Boolean ScriptEnable { get => scriptEnable; set { scriptEnable = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScriptEnable")); } }
    }
}
