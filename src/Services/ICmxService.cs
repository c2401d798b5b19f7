/*
 * WCF service contract that exposes the camera-mixing application to remote clients. Clients can
 * browse test folders, open and save tests, edit test metadata, fetch or set images, drive
 * playback and recording, and manage time events and measures by name. Properties become remote
 * operations because their accessors carry OperationContract. Recording and sequence playback use
 * the asynchronous Begin/End pattern, so a client starts them and collects the result later.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Ralralin.Services
{
    /// <summary>
    /// The namespace string qualifies the contract's messages, so changing it breaks clients built
    /// against the current value.
    /// </summary>
    [ServiceContract(Namespace = "http://Ralralin.Services")]
    public interface ICmxService
    {
        // service delegation
        [OperationContract]
        void SignalClientId(string clientId);

        /// <summary>
        /// Each accessor marked OperationContract becomes its own operation, which WCF names after
        /// the accessor, for example get_ServerDateAndTime.
        /// </summary>
        [DataMember]
        long ServerDateAndTime { [OperationContract] get; }

        [DataMember]
        string DefaultFolder { [OperationContract] get; [OperationContract] set; }

        // test handler
        [OperationContract]
        string[] GetAllTestsPaths();
        [OperationContract]
        string[] GetTestsPaths(string folder);
        [OperationContract]
        string[] GetRootFoldersPaths();
        [OperationContract]
        string[] GetFoldersPathsIn(string folder);
        [OperationContract]
        string[] GetTestsPathsIn(string folder);

        // test
        [OperationContract]
        bool OpenTest(String testPath);

        [OperationContract]
        bool SaveTest();
        [OperationContract]
        bool SaveTestAs(String fileName);

        [OperationContract]
        String GetTestName();

        [DataMember]
        String TestName { [OperationContract] get; [OperationContract] set; }

        [DataMember]
        String FilePath { [OperationContract] get; [OperationContract] set; }

        [DataMember]
        int TestNumber { [OperationContract] get; [OperationContract] set; }

        [DataMember]
        long DateAndTime { [OperationContract] get; }

        [DataMember]
        String Comment { [OperationContract] get; [OperationContract] set; }
        [OperationContract]
        void AppendComment(string text);

        /// <summary>
        /// Test duration. Null if no file opened
        /// </summary>
        [DataMember]
        double Duration { [OperationContract] get; }

        [DataMember]
        double CaptureDuration { [OperationContract] get; [OperationContract] set; }
        /// <summary>
        /// FrameRate. Null if no file opened
        /// </summary>
        [DataMember]
        double FrameRate { [OperationContract] get; }

        /// <summary>
        /// Video count. Null if no file opened
        /// </summary>
        [DataMember]
        int VideoCount { [OperationContract] get; }

        /// <summary>
        /// ref : num vidéo dans la scène. si -1, photo si dispo
        /// </summary>
        /// <param name="videoNum"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetImage(int videoNum);
        /// <summary>
        /// Takes raw image bytes, the counterpart of the byte array that GetImage returns. The
        /// image format is left to the implementation.
        /// </summary>
        [OperationContract]
        bool SetTestImage(byte[] buffer);

        /// <summary>
        /// Current play mode time. In seconds
        /// </summary>
        [DataMember]
        double CurrentTime { [OperationContract] get; [OperationContract] set; }

        [DataMember]
        bool PlayingMode { [OperationContract] get; [OperationContract] set; } // true for play, false for record mode
        [DataMember]
        bool Playing { [OperationContract] get; [OperationContract] set; }

        [OperationContract]
        void ChangeSpeed(int speedChange);
        [OperationContract]
        void Backward();
        [OperationContract]
        void Forward();

        [DataMember]
        bool Recording { [OperationContract] get; [OperationContract] set; }

        /// <summary>
        /// With AsyncPattern, WCF treats BeginRecord and EndRecord as one operation named Record,
        /// so the client sees a call that takes a duration and returns a double. EndRecord
        /// therefore needs no attribute of its own.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRecord(double duration, AsyncCallback callback, object state);
        /// <summary>
        /// Must be called with the IAsyncResult from BeginRecord to get the returned double.
        /// </summary>
        double EndRecord(IAsyncResult ar);

        // time events
        [OperationContract]
        string CreateTimeEvent(double time, string name);
        /// <summary>
        /// Apart from creation, every time-event call identifies the event by its name string.
        /// Renaming maps oldName to newName and returns a bool.
        /// </summary>
        [OperationContract]
        bool SetTimeEventName(string oldName, string newName);
        [OperationContract]
        string[] GetTimeEventsNames();
        [OperationContract]
        bool SuppressTimeEvent(String name);
        [OperationContract]
        void SuppressAllTimeEvents();
        /// <summary>
        /// Time is offered both as a float and as display text. The measure calls below follow the
        /// same pair pattern for both time and value.
        /// </summary>
        [OperationContract]
        float GetTimeEventTime(string name);
        [OperationContract]
        string GetTimeEventTimeText(string name);

        // play sequences
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginPlaySequences(double[] begin, double[] end, float interSequenceTime, AsyncCallback endPlaySequencesCB, Object state);
        /// <summary>
        /// Paired with BeginPlaySequences under AsyncPattern, forming a single PlaySequences
        /// operation. It returns the bool result and needs no attribute.
        /// </summary>
        bool EndPlaySequences(IAsyncResult ar);
        [OperationContract]
        void StopPlaySequences();
        [OperationContract]
        bool PausePlaySequences();
        [OperationContract]
        void SkipSequence(int sens);


        // measures
        [OperationContract]
        string[] GetMeasuresNames();
        /// <summary>
        /// Measures, like time events, are addressed by name.
        /// </summary>
        [OperationContract]
        bool SuppressMeasure(String name);
        [OperationContract]
        void SuppressAllMeasures();
        [OperationContract]
        float GetMeasureTime(string name);
        [OperationContract]
        string GetMeasureTimeText(string name);
        [OperationContract]
        float GetMeasureValue(string name);
        [OperationContract]
        string GetMeasureValueText(string name);
    }
}
