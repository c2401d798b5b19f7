/*
 * Reads and writes one recorded foot step as a binary record and keeps per-frame pressure data for
 * drawing. GetFrom and PutTo mirror each other in this order: a StepDescriptor header, the overall
 * maximum pressure, the frame offset, every frame's Height×Width grid row by row, the per-frame
 * maxima, and the per-frame centre-of-pressure points. pressuresSum is not stored; GetFrom
 * rebuilds it while reading the grids. StartTime, EndTime and BuidCoPGraphicsPath all depend on a
 * descriptor that GetFrom has filled.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Ralralin.Document_Forms.Pressures
{
  public class FootscanStep
  {
    /// <summary>
    /// Sizes every array below: frameNo frames, each Height rows by Width columns.
    /// </summary>
    public StepDescriptor Descriptor;

    public short[][,] pressures;    // matrix of each frame
    public short[] maxPressures;    // max pressure of each frame
    public Point[] CoP;
    /// <summary>
    /// Sum of all cells of each frame, computed in GetFrom rather than read from the stream.
    /// </summary>
    public int[] pressuresSum;
    public int frameOffset;
    public GraphicsPath CoPGraphicsPath;
    public short maxPressure;

    /// <summary>
    /// One slot per frame, created empty by GetFrom; nothing here fills it.
    /// </summary>
    public Bitmap[] Images;
    public int lastFrameDrawn;
    public bool drawn;


    /// <summary>
    /// Any exception while reading, such as a truncated stream, is swallowed and yields null, so
    /// callers must check the result; the reader may be left part-way through the record.
    /// </summary>
    public static FootscanStep CreateFrom(BinaryReader bReader)
    {
      try
      {
        FootscanStep fs = new FootscanStep();
        fs.GetFrom(bReader);

        return fs;
      }
      catch
      {
      }

      return null;
    }

    /// <summary>
    /// Computed in int arithmetic and only then widened, so the result is whole milliseconds,
    /// truncated: frameOffset 10, StartFrame 5 and FrameRate 200 give 15*1000/200 = 75.
    /// </summary>
    public double StartTime
    {
      get { return ((frameOffset + Descriptor.StartFrame) * 1000 / Descriptor.FrameRate); }
    }

    /// <summary>
    /// Adds frameNo to the start frame; with the numbers above and frameNo 40, 55*1000/200 = 275
    /// ms.
    /// </summary>
    public double EndTime
    {
      get { return (frameOffset + Descriptor.StartFrame + Descriptor.frameNo) * 1000 / Descriptor.FrameRate; }
    }

    /// <summary>
    /// Field order here must match GetFrom exactly, since the format carries no tags or lengths.
    /// </summary>
    public void PutTo(BinaryWriter bWriter)
    {
      Descriptor.PutTo(bWriter);
      bWriter.Write(maxPressure);
      bWriter.Write(frameOffset);

      for (int k = 0; k < Descriptor.frameNo; k++)
      {
        for (int i = 0; i < Descriptor.Height; i++)
        {
          for (int j = 0; j < Descriptor.Width; j++)
          {
            bWriter.Write(pressures[k][i, j]);
          }
        }
      }

      for (int k = 0; k < Descriptor.frameNo; k++)
      {
        bWriter.Write(maxPressures[k]);
      }

      for (int k = 0; k < Descriptor.frameNo; k++)
      {
        bWriter.Write(CoP[k].X);
        bWriter.Write(CoP[k].Y);
      }
    }

    /// <summary>
    /// Replaces every array, so earlier images or sums of this instance are dropped.
    /// </summary>
    public void GetFrom(BinaryReader bReader)
    {
      Descriptor = new StepDescriptor();
      Descriptor.GetFrom(bReader);
      maxPressure = bReader.ReadInt16();
      frameOffset = bReader.ReadInt32();
      pressures = new short[Descriptor.frameNo][,];


      pressuresSum = new int[Descriptor.frameNo];

      for (int k = 0; k < Descriptor.frameNo; k++)
      {
        // Each frame gets its own grid, indexed [row, column] as [i, j].
        pressures[k] = new short[Descriptor.Height, Descriptor.Width];
        int i, j, sum = 0;

        for (i = 0; i < Descriptor.Height; i++)
        {
          for (j = 0; j < Descriptor.Width; j++)
          {
            pressures[k][i, j] = bReader.ReadInt16();
            sum += pressures[k][i, j];
          }
        }

        pressuresSum[k] = sum;
      }

      maxPressures = new short[Descriptor.frameNo];
      CoP = new Point[Descriptor.frameNo];

      for (int k = 0; k < Descriptor.frameNo; k++)
      {
        maxPressures[k] = bReader.ReadInt16();
      }

      CoP = new Point[Descriptor.frameNo];

      for (int k = 0; k < Descriptor.frameNo; k++)
      {
        CoP[k] = new Point(bReader.ReadInt32(), bReader.ReadInt32());
      }

      Images = new Bitmap[Descriptor.frameNo];
    }

    /// <summary>
    /// Y is flipped against Height*7, so larger CoP.Y values draw higher up. A segment joins frames
    /// i-1 and i only when both X values are non-negative, so a negative X breaks the line into
    /// separate pieces; fewer than two points give an empty path.
    /// </summary>
    public void BuidCoPGraphicsPath()
    {
      CoPGraphicsPath = new GraphicsPath();
      int Y0 = Descriptor.Height * 7;

      for (int i = 1; i < CoP.Length; i++)
      {
        if (CoP[i].X >= 0 && CoP[i - 1].X >= 0)
        {
          CoPGraphicsPath.AddLine(CoP[i - 1].X, Y0 - CoP[i - 1].Y, CoP[i].X, Y0 - CoP[i].Y);
        }
      }
    }
  }

  /// <summary>
  /// Header written before the grids; Width, Height and frameNo fix how many values follow it. Both
  /// methods use one Boolean byte then nine Int32 values, 37 bytes in all, in the same order.
  /// </summary>
  public class StepDescriptor
  {
    public bool LeftRight;
    public int StartFrame;
    public int frameNo;
    public int FrameRate;
    public int xDim;
    public int yDim;
    public int Bottom;
    public int Left;
    public int Width;
    public int Height;

    public void PutTo(BinaryWriter bWriter)
    {
      bWriter.Write(LeftRight);
      bWriter.Write(StartFrame);
      bWriter.Write(frameNo);
      bWriter.Write(FrameRate);
      bWriter.Write(xDim);
      bWriter.Write(yDim);
      bWriter.Write(Bottom);
      bWriter.Write(Left);
      bWriter.Write(Width);
      bWriter.Write(Height);
    }

    public void GetFrom(BinaryReader bReader)
    {
      LeftRight = bReader.ReadBoolean();
      StartFrame = bReader.ReadInt32();
      frameNo = bReader.ReadInt32();
      FrameRate = bReader.ReadInt32();
      xDim = bReader.ReadInt32();
      yDim = bReader.ReadInt32();
      Bottom = bReader.ReadInt32();
      Left = bReader.ReadInt32();
      Width = bReader.ReadInt32();
      Height = bReader.ReadInt32();
    }
  }

  public class PressureVect
  {
    public float Pressure;
    public Point Pos;
    public StepKind StepKind;

    public PressureVect(float pressure, Point position, StepKind stepKind)
    {
      Pressure = pressure;
      Pos = position;
      StepKind = stepKind;
    }
  }

  /// <summary>
  /// The one-argument constructor sets Reason to FootscanReasons.loading.
  /// </summary>
  public class FootscanEventArgs : EventArgs
  {
    Footscan footscanObj;
    FootscanReasons reason;

    public FootscanEventArgs(Footscan footscan)
    {
      footscanObj = footscan;
      reason = FootscanReasons.loading;
    }

    public FootscanEventArgs(Footscan footscan, FootscanReasons reason)
    {
      footscanObj = footscan;
      this.reason = reason;
    }

    public Footscan FootscanObj
    {
      get { return footscanObj; }
    }

    public FootscanReasons Reason
    {
      get { return reason; }
    }
  }
}
