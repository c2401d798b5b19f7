/*
 * Holds one test's state and reads and writes it as XML. Video paths and their sync offsets are
 * parallel lists, where index i is video i + 1; the durations given to ComputeDuration then bound
 * FirstCommonTime and LastCommonTime. Windows learn of changes through docChangeDlg, which
 * BroadcastDocChanged calls. Save stores paths relative when they lie in the test's folder and
 * Load resolves them back against the file it reads, so MoveVideosBeside is meant to run before
 * Save to bring the videos into that folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Ralralin.Document_Forms.Pressures;
using Ralralin.Document_Forms.ViewForms;
using Ralralin.Measure;
using Ralralin.Time_Events;

namespace Ralralin
{
    /// <summary>
    /// The test that every window shares: its fields, videos, photo, time events, measures, video projectors and
    /// pressure data. Times are in milliseconds. A test is an XML file (.cmx) with its videos, photo and step file
    /// beside it.
    /// </summary>
    public class CDocument
    {
        public const string FileExtension = ".cmx";

        /// <summary>
        /// Null means no listener; BroadcastDocChanged checks for it before calling.
        /// </summary>
        public docChangeDlg docChangeDlg;
        public TimeEventArray itsTimeEventArray = new TimeEventArray();
        public CMeasureArray itsMeasures = new CMeasureArray();
        public Footscan footscan;

        /// <summary>
        /// Replaced, not cleared, by SetVideoCaptureFileNames, and renamed in place by
        /// MoveVideosBeside.
        /// </summary>
        private StringCollection videoFiles = new StringCollection();
        /// <summary>
        /// Kept at the same length and order as videoFiles by ClearSyncOffsets and Load; Offset
        /// tolerates a shorter list.
        /// </summary>
        private List<double> syncOffsets = new List<double>();
        /// <summary>
        /// Empty until ComputeDuration stores the durations, so the common times then fall back to
        /// 0 and the test's Duration.
        /// </summary>
        private double[] videosDuration = new double[0];
        private List<IVideoProjector> projectors = new List<IVideoProjector>();
        private DateTime sessionDate = DateTime.Now;
        private bool changed;
        private bool photoPresent;
        private double currentTime;
        /// <summary>
        /// The slider limits are held as long but saved and read back as int.
        /// </summary>
        private long dbImag;
        private long fnImag;

        public CDocument()
        {
            Name = "";
            Comment = "";
            // At 25 frames per second, FramePeriod is 1000 / 25 = 40 ms.
            FrameRate = 25;
        }

        public string Name { get; set; }
        public int TestNumber { get; set; }
        public string Comment { get; set; }
        public double Duration { get; set; }
        public double FrameRate { get; set; }
        public string FileName { get; private set; }
        public string PhotoFile { get; set; }
        public string FootscanFile { get; set; }
        public bool VideoFilesPresent { get; private set; }
        public bool NewDocRecorded { get; set; }

        public string Date
        {
            get { return sessionDate.ToShortDateString(); }
        }

        public string Time
        {
            get { return sessionDate.ToLongTimeString(); }
        }

        public DateTime SessionDate
        {
            get { return sessionDate; }
        }

        public string DurationInSec
        {
            // For example, a Duration of 12340 ms shows as 12.34 s, with the current culture's
            // decimal separator.
            get { return (Duration / 1000).ToString("0.00") + " s"; }
        }

        public double FramePeriod
        {
            // A FrameRate of zero gives positive infinity, since the division is in double.
            get { return 1000 / FrameRate; }
        }

        public int NbVideo
        {
            get { return videoFiles.Count; }
        }

        public List<double> SyncOffsets
        {
            get { return syncOffsets; }
        }

        public bool PhotoPresent
        {
            get { return photoPresent; }
        }

        public void ResetSessionDate()
        {
            sessionDate = DateTime.Now;
        }

        /// <summary>
        /// The file of a video, numbered from 1.
        /// </summary>
        public string GetVideoFileName(int nuVideo)
        {
            // Video numbers start at 1, so with two videos a request for 0 or 3 gives null rather
            // than throwing.
            return (nuVideo >= 1 && nuVideo <= videoFiles.Count) ? videoFiles[nuVideo - 1] : null;
        }

        /// <summary>
        /// The recorded files become the test's videos, with no offset; null leaves the test without video.
        /// </summary>
        public void SetVideoCaptureFileNames(StringCollection fileNames)
        {
            // The names are copied into a new collection, so later changes to the caller's
            // collection do not reach the test.
            videoFiles = new StringCollection();
            if (fileNames != null)
                foreach (string fileName in fileNames)
                    videoFiles.Add(fileName);
            // Must follow the new list so that there is exactly one zero offset per new video.
            ClearSyncOffsets();
            // Stays false until SetVideoFilesPresent is called once the files are known to be
            // there.
            VideoFilesPresent = false;
        }

        public void SetVideoFilesPresent()
        {
            VideoFilesPresent = videoFiles.Count > 0;
        }

        /// <summary>
        /// A recording starts: the videos the test had are no longer its own.
        /// </summary>
        public void SuppressImportedVideo()
        {
            SetVideoCaptureFileNames(null);
            // Projectors are matched by video number, so they go with the videos they referred to.
            projectors.Clear();
        }

        public void ClearSyncOffsets()
        {
            syncOffsets.Clear();
            for (int i = 0; i < videoFiles.Count; i++)
                syncOffsets.Add(0);
        }

        /// <summary>
        /// Keeps each video's duration and gives the test's: the end of the video that ends last on the time line.
        /// </summary>
        public double ComputeDuration(double[] durations)
        {
            // Durations use the same index as videoFiles. For example, offsets {0, 500} and
            // durations {3000, 3000} give max(3000, 500 + 3000) = 3500. Duration itself is left
            // for the caller to set.
            videosDuration = durations;
            double duration = 0;
            for (int i = 0; i < durations.Length; i++)
                duration = Math.Max(duration, Offset(i) + durations[i]);
            return duration;
        }

        /// <summary>
        /// The first time at which every video has started.
        /// </summary>
        public double FirstCommonTime
        {
            get
            {
                // Starting from 0 means a negative offset never moves the result below 0; offsets
                // {0, 500} give 500.
                double time = 0;
                for (int i = 0; i < videosDuration.Length; i++)
                    time = Math.Max(time, Offset(i));
                return time;
            }
        }

        /// <summary>
        /// The time of the last frame that every video still shows: one frame period before the end of the first video
        /// to end (of the test when the durations are not known).
        /// </summary>
        public double LastCommonTime
        {
            get
            {
                // Videos whose duration is not positive are ignored. With Duration 3500, offsets
                // {0, 500}, durations {3000, 3000} and 25 frames per second, the minimum is 3000
                // and the result is 3000 - 40 = 2960, clamped at 0.
                double time = Duration;
                for (int i = 0; i < videosDuration.Length; i++)
                    if (videosDuration[i] > 0)
                        time = Math.Min(time, Offset(i) + videosDuration[i]);
                return Math.Max(0, time - FramePeriod);
            }
        }

        private double Offset(int nuVideo)
        {
            // An index beyond the offsets list, as when more durations than videos are given,
            // counts as no offset.
            return nuVideo < syncOffsets.Count ? syncOffsets[nuVideo] : 0;
        }

        /// <summary>
        /// The left and right limits of the analysed part, in samples of the time slider.
        /// </summary>
        public long GetDBImag()
        {
            return dbImag;
        }

        public long GetFNImag()
        {
            return fnImag;
        }

        public void SetLimits(long dbImag, long fnImag)
        {
            this.dbImag = dbImag;
            this.fnImag = fnImag;
            // Listeners are told with this document as owner; the limits alone do not mark the
            // document changed.
            BroadcastDocChanged(kDocChgReasons.PDImagChanged, this);
        }

        public double GetCurrentTime()
        {
            return currentTime;
        }

        public void SetCurrentTime(double time)
        {
            // Only stores the time; nothing is broadcast.
            currentTime = time;
        }

        public void SetPhoto(bool present)
        {
            photoPresent = present;
            SetChanged(true);
        }

        public void SetChanged(bool isChanged)
        {
            changed = isChanged;
        }

        /// <summary>
        /// A new recording that was never saved counts as a change.
        /// </summary>
        public bool GetChanged()
        {
            return changed || NewDocRecorded;
        }

        public void BroadcastDocChanged(kDocChgReasons reason, object owner)
        {
            if (docChangeDlg != null)
                docChangeDlg(reason, owner);
        }

        public IVideoProjector FindProjector(int nuVideo)
        {
            return projectors.Find(p => p.NuVideo == nuVideo);
        }

        public void SetVideoProjector(int nuVideo, IVideoProjector projector)
        {
            // At most one projector is kept per video number: a new one replaces the old, and null
            // only removes it.
            projectors.RemoveAll(p => p.NuVideo == nuVideo);
            if (projector != null)
                projectors.Add(projector);
            SetChanged(true);
        }

        /// <summary>
        /// The file beside the test of a file name kept in it.
        /// </summary>
        private string Beside(string fileName)
        {
            // Null and rooted paths pass through, as do all paths while the test has no file name.
            // Otherwise, with a test at tests\run.cmx, the name run_1.avi becomes tests\run_1.avi.
            return (fileName == null || Path.IsPathRooted(fileName) || FileName == null) ? fileName : Path.Combine(Path.GetDirectoryName(FileName), fileName);
        }

        private string Relative(string fileName)
        {
            // Only files directly in the test's folder become bare names; files anywhere else,
            // even in a subfolder, keep their path as given. The folders are compared as exact
            // strings.
            return (fileName != null && FileName != null && Path.GetDirectoryName(fileName) == Path.GetDirectoryName(FileName)) ? Path.GetFileName(fileName) : fileName;
        }

        /// <summary>
        /// Puts the videos into the folder of a test file, under the test's name: test.cmx gets test_1.avi, test_2.avi...
        /// A new recording's temporary videos are moved; a saved test's videos are copied, so that test keeps them.
        /// </summary>
        public void MoveVideosBeside(string testFileName)
        {
            // The full path of the test without its extension, so run.cmx leads to run_1.avi,
            // run_2.avi and so on in the same folder.
            string baseName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(testFileName)), Path.GetFileNameWithoutExtension(testFileName));
            for (int i = 0; i < videoFiles.Count; i++)
            {
                // The video number starts at 1, and each video keeps its own extension.
                string target = baseName + "_" + (i + 1) + Path.GetExtension(videoFiles[i]);
                // Nothing is moved when a video is already in place or its file does not exist,
                // though its path is still changed below.
                if (videoFiles[i] != target && File.Exists(videoFiles[i]))
                {
                    // An existing target is removed first, since File.Move and File.Copy without
                    // overwrite both throw when the target exists.
                    if (File.Exists(target))
                        File.Delete(target);
                    if (NewDocRecorded)
                        File.Move(videoFiles[i], target);
                    else
                        File.Copy(videoFiles[i], target);
                }
                videoFiles[i] = target;
            }
        }

        /// <summary>
        /// Writes the test file; the paths of the files in its folder are kept relative to it.
        /// </summary>
        public void Save(string fileName)
        {
            // Set before writing because Relative compares against this new folder, so Save As
            // stores paths relative to the new location.
            FileName = Path.GetFullPath(fileName);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(FileName, settings))
            {
                writer.WriteStartElement("Test");
                XmlUtilities.WriteElement(writer, "Name", Name);
                XmlUtilities.WriteElement(writer, "TestNumber", TestNumber);
                XmlUtilities.WriteElement(writer, "Comment", Comment);
                XmlUtilities.WriteElement(writer, "SessionDate", sessionDate);
                XmlUtilities.WriteElement(writer, "Duration", Duration);
                XmlUtilities.WriteElement(writer, "FrameRate", FrameRate);
                XmlUtilities.WriteElement(writer, "DBImag", (int)dbImag);
                XmlUtilities.WriteElement(writer, "FNImag", (int)fnImag);
                // A photo is written only while it is both marked present and named.
                if (photoPresent && PhotoFile != null)
                    XmlUtilities.WriteElement(writer, "Photo", Relative(PhotoFile));
                if (FootscanFile != null)
                    XmlUtilities.WriteElement(writer, "Footscan", Relative(FootscanFile));
                writer.WriteStartElement("Videos");
                for (int i = 0; i < videoFiles.Count; i++)
                {
                    writer.WriteStartElement("Video");
                    // XmlConvert writes culture-independent numbers, so offsets and times read
                    // back the same under any locale.
                    writer.WriteAttributeString("Offset", XmlConvert.ToString(Offset(i)));
                    writer.WriteString(Relative(videoFiles[i]));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement("TimeEvents");
                foreach (TimeEvent timeEvent in itsTimeEventArray)
                {
                    writer.WriteStartElement("TimeEvent");
                    writer.WriteAttributeString("Name", timeEvent.Name);
                    writer.WriteAttributeString("ShortName", timeEvent.ShortName);
                    writer.WriteAttributeString("Time", XmlConvert.ToString(timeEvent.Time));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement("Measures");
                // Each measure writes its own element, which Load hands back to StaticMeasure.Load
                // one child at a time.
                foreach (StaticMeasure measure in itsMeasures)
                    measure.Save(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("Projectors");
                foreach (IVideoProjector projector in projectors)
                    projector.Save(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            // Reached only when writing succeeded; if writing throws, both flags keep showing
            // unsaved changes.
            changed = false;
            NewDocRecorded = false;
        }

        /// <summary>
        /// Reads a test file; throws when it is missing or is no test.
        /// </summary>
        public static CDocument Load(string fileName)
        {
            CDocument doc = new CDocument();
            // Set before reading so Beside resolves the stored names against the folder of the
            // file being read.
            doc.FileName = Path.GetFullPath(fileName);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            using (XmlReader reader = XmlReader.Create(doc.FileName, settings))
            {
                // Skips the declaration to the root element, which must be Test.
                reader.MoveToContent();
                if (reader.Name != "Test")
                    throw new InvalidDataException(fileName);
                // Steps into the first child. Each case below must leave the reader past its
                // element, and the loop stops at Test's end tag.
                reader.Read();
                while (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Name": doc.Name = reader.ReadElementContentAsString(); break;
                        case "TestNumber": doc.TestNumber = reader.ReadElementContentAsInt(); break;
                        case "Comment": doc.Comment = reader.ReadElementContentAsString(); break;
                        case "SessionDate": doc.sessionDate = reader.ReadElementContentAsDateTime(); break;
                        case "Duration": doc.Duration = reader.ReadElementContentAsDouble(); break;
                        case "FrameRate": doc.FrameRate = reader.ReadElementContentAsDouble(); break;
                        case "DBImag": doc.dbImag = reader.ReadElementContentAsInt(); break;
                        case "FNImag": doc.fnImag = reader.ReadElementContentAsInt(); break;
                        case "Photo": doc.PhotoFile = doc.Beside(reader.ReadElementContentAsString()); break;
                        case "Footscan": doc.FootscanFile = doc.Beside(reader.ReadElementContentAsString()); break;
                        case "Videos":
                            ReadChildren(reader, delegate
                            {
                                // The Offset attribute is read first, because reading the content
                                // moves the reader past the element and its attributes.
                                doc.syncOffsets.Add(XmlConvert.ToDouble(reader.GetAttribute("Offset")));
                                doc.videoFiles.Add(doc.Beside(reader.ReadElementContentAsString()));
                            });
                            break;
                        case "TimeEvents":
                            ReadChildren(reader, delegate
                            {
                                // Each event gets the next index and the number of videos read so
                                // far, so it depends on Videos coming before TimeEvents, which is
                                // the order Save writes.
                                TimeEvent timeEvent = new TimeEvent(doc.itsTimeEventArray.Count, XmlConvert.ToSingle(reader.GetAttribute("Time")), doc.NbVideo);
                                timeEvent.Name = reader.GetAttribute("Name");
                                timeEvent.ShortName = reader.GetAttribute("ShortName");
                                doc.itsTimeEventArray.Add(timeEvent);
                                // A time event holds only attributes, so Skip is what moves past
                                // it.
                                reader.Skip();
                            });
                            break;
                        case "Measures":
                            ReadChildren(reader, delegate
                            {
                                StaticMeasure measure = StaticMeasure.Load(reader);
                                if (measure != null)
                                    doc.itsMeasures.Add(measure);
                            });
                            break;
                        case "Projectors":
                            ReadChildren(reader, delegate
                            {
                                IVideoProjector projector = VideoProjector.Load(reader);
                                if (projector != null)
                                    doc.projectors.Add(projector);
                            });
                            break;
                        // Unknown elements are skipped whole, children included.
                        default: reader.Skip(); break;
                    }
                }
            }
            // Based on the count alone; whether the files exist is not checked.
            doc.VideoFilesPresent = doc.NbVideo > 0;
            // When the footscan file is missing, FootscanFile keeps its name but footscan stays
            // null.
            if (doc.FootscanFile != null && File.Exists(doc.FootscanFile))
                doc.footscan = Footscan.Load(doc.FootscanFile);
            return doc;
        }

        /// <summary>
        /// Runs readChild on each child element, each call moving the reader past its element, and leaves the reader
        /// past the parent.
        /// </summary>
        private static void ReadChildren(XmlReader reader, Action readChild)
        {
            // An empty parent such as an empty Videos element has no end tag, so a single Read
            // passes it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            // readChild must move past its element each time; otherwise this loop never ends.
            while (reader.NodeType == XmlNodeType.Element)
                readChild();
            // Passes the parent's end tag.
            reader.Read();
        }
    }
}
