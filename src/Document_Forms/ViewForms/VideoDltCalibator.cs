/*
 * Calibrates a camera with the direct linear transformation: eleven coefficients map a 3D point to
 * image pixels, and the calibration is saved to and loaded from XML. Known 3D reference points and
 * image targets are paired by index and solved by least squares in CalibrationPart.
 * OpticalCenterEstimation then recovers the camera centre from the projection matrix. When the
 * pairing is unknown, PushTargets uses CombinationBuilder to build the allowed orderings of the
 * pushed targets. The parameterless Calibrate tries each one and keeps a result with small
 * reprojection error and a camera distance near ExpectedDistToCamera. CalibrationPart sets the
 * shared fields Lv, ProjectionMatrix and succeeded, which the later steps read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NR4B;
using System.Drawing;
using System.Windows.Forms;


namespace Ralralin.Document_Forms.ViewForms
{
  public class VideoDltCalibator : VideoProjector, IVideoProjector
  {
    /// <summary>
    /// Candidate orderings; entry i of each array is the index into newRefPoints paired with
    /// calibration target i.
    /// </summary>
    List<int[]> referencesIdxs;
    List<Target> calibrationTargets;
    /// <summary>
    /// Working buffer reused by the parameterless Calibrate for each candidate ordering.
    /// </summary>
    List<PointD> refPoints;
    List<PointD> newRefPoints;
    static readonly string XML_ELEMENT_AINV = "AINVd16";
    static readonly string XML_ELEMENT_AINV_L = "AINVL";
    static readonly string XML_ELEMENT_APP = "APPd16";
    static readonly string XML_ELEMENT_APP_L = "APPL";
    /// <summary>
    /// DLT coefficients L0..L10; the projection denominator uses L8..L10 plus a fixed 1.
    /// </summary>
    VectorD Lv;
    public MatrixD ProjectionMatrix;
    /// <summary>
    /// Camera centre in reference-point coordinates, set by OpticalCenterEstimation.
    /// </summary>
    VectorD Cv;
    double ExpectedToCamera;


    public static string VP_Type
    {
      get { return "calibrator"; }
    }

    public VideoDltCalibator(int nuVideo)
      : base(nuVideo)
    {
      referencesIdxs = new List<int[]>();
      ExpectedToCamera = 3000;
    }

    public VideoDltCalibator(int nuVideo, string cameraName)
      : base(nuVideo, cameraName)
    {
      referencesIdxs = new List<int[]>();
      ExpectedToCamera = 3000;
    }

    public override string TypeString
    {
      get { return VP_Type; }
    }

    /// <summary>
    /// Same DLT mapping as ProjectToCam, but the denominator is multiplied by blobsMagnification,
    /// so the result is divided by that factor: with magnification 2, a point at pixel (400, 300)
    /// comes out as (200, 150). The int casts truncate toward zero.
    /// </summary>
    public override Point Project(float[] t3d)
    {
      double denominator = (Lv[8] * t3d[0]) + (Lv[9] * t3d[1]) + (Lv[10] * t3d[2]) + 1;

      denominator *= blobsMagnification;

      return new Point(
        (int)(((Lv[0] * t3d[0]) + (Lv[1] * t3d[1]) + (Lv[2] * t3d[2]) + Lv[3]) / denominator),
        (int)(((Lv[4] * t3d[0]) + (Lv[5] * t3d[1]) + (Lv[6] * t3d[2]) + Lv[7]) / denominator));
    }

    public override Point ProjectToCam(float[] t3d)
    {
      double denominator = (Lv[8] * t3d[0]) + (Lv[9] * t3d[1]) + (Lv[10] * t3d[2]) + 1;

      return new Point(
        (int)(((Lv[0] * t3d[0]) + (Lv[1] * t3d[1]) + (Lv[2] * t3d[2]) + Lv[3]) / denominator),
        (int)(((Lv[4] * t3d[0]) + (Lv[5] * t3d[1]) + (Lv[6] * t3d[2]) + Lv[7]) / denominator));
    }

    protected override void SaveElements(XmlWriter writer)
    {
      // Only the newer element names are written; LoadElements still accepts the older names.
      XmlUtilities.WriteElement(writer, XML_ELEMENT_AINV_L, (double[])Lv, null);
      XmlUtilities.WriteElement(writer, XML_ELEMENT_APP_L, (double[])Cv, null);
    }

    /// <summary>
    /// Returns true when the current element was one of the four names and its values were
    /// consumed, and false to leave any other element to the caller.
    /// </summary>
    protected override bool LoadElements(XmlReader reader)
    {
      if (reader.Name.Equals(XML_ELEMENT_AINV_L))
      {
        reader.MoveToContent();
        Lv = new VectorD(XmlUtilities.ReadElementDoubleTab(reader));
        return true;
      }
      else if (reader.Name.Equals(XML_ELEMENT_APP_L))
      {
        reader.MoveToContent();
        Cv = new VectorD(XmlUtilities.ReadElementDoubleTab(reader));
        return true;
      }
      else if (reader.Name.Equals(XML_ELEMENT_AINV)) // to allow retrocompatibility with older calib files format
      {
        reader.MoveToContent();
        Lv = new VectorD(XmlUtilities.ReadElementDoubleTab_old(reader));
        return true;
      }
      else if (reader.Name.Equals(XML_ELEMENT_APP)) // to allow retrocompatibility with older calib files format
      {
        reader.MoveToContent();
        Cv = new VectorD(XmlUtilities.ReadElementDoubleTab_old(reader));
        return true;
      }
      return false;
    }

    public override double RmsError
    {
      get { return rmsError; }
    }

    public override VectorD OpticalCenter
    {
      get { return Cv; }
    }

    public int CalibrationPointsCount
    {
      get { return calibrationTargets.Count; }
    }

    public double ExpectedDistToCamera
    {
      get { return ExpectedToCamera; }
      set { ExpectedToCamera = value; }
    }

    /// <summary>
    /// RefPoints must be set before the first call, since the capacity check counts newRefPoints.
    /// If the total would exceed the reference points, a message is shown and nothing is added.
    /// Otherwise the new targets are appended, and every ordering of this batch is crossed with the
    /// existing orderings. Pushing 2 targets gives [0,1] and [1,0]; pushing 2 more gives [0,1,2,3],
    /// [0,1,3,2], [1,0,2,3] and [1,0,3,2].
    /// </summary>
    public void PushTargets(Target[] targets)
    {
      if (calibrationTargets == null)
      {
        calibrationTargets = new List<Target>(targets.Length);
      }

      if (calibrationTargets.Count + targets.Length > newRefPoints.Count)
      {
        Utilities.ShowMessage(null,
        "Too much targets for the calibration structure provided.",
        MessageBoxButtons.OK, MessageBoxIcon.Hand);

        return;
      }

      foreach (Target t in targets)
      {
        calibrationTargets.Add(t);
      }

      CombinationBuilder cb = new CombinationBuilder(targets.Length);

      if (referencesIdxs.Count == 0)
      {
        referencesIdxs = cb.Combinations;
      }
      else
      {
        List<int[]> newRefsCombi = new List<int[]>();
        // l is the number of targets already covered, so the new indices are shifted past them.
        int l = referencesIdxs[0].Length;
        int[] combination = new int[calibrationTargets.Count];

        foreach (int[] currentCombination in referencesIdxs)
        {
          for(int i=0; i<currentCombination.Length; i++)
            combination[i] = currentCombination[i];
          
          foreach (int[] newCombination in cb.Combinations)
          {
            for (int i = 0; i < newCombination.Length; i++)
              combination[l + i] = newCombination[i] + l;

            // The buffer is reused across iterations, so each stored entry must be a copy.
            newRefsCombi.Add((int[])combination.Clone());
          }
        }

        referencesIdxs = newRefsCombi;
      }
    }

    public List<PointD> RefPoints
    {
      set { newRefPoints = value; }
    }

    /// <summary>
    /// Unscaled DLT projection with float precision, used by RmsComputation.
    /// </summary>
    public PointF Project(PointD t3d)
    {
      double denominator = (Lv[8] * t3d.X) + (Lv[9] * t3d.Y) + (Lv[10] * t3d.Z) + 1;

      return new PointF(
        (float)(((Lv[0] * t3d.X) + (Lv[1] * t3d.Y) + (Lv[2] * t3d.Z) + Lv[3]) / denominator),
        (float)(((Lv[4] * t3d.X) + (Lv[5] * t3d.Y) + (Lv[6] * t3d.Z) + Lv[7]) / denominator));
    }

    /// <summary>
    /// Image points arrive with their origin at the frame centre and Y pointing up; they are
    /// converted to pixel coordinates with the origin top-left and Y pointing down. For a 640×480
    /// video, (10, 20) becomes (330, 220). Target numbers start at 1.
    /// </summary>
    public void Calibrate(IVideoPanel videoPanel, List<PointD> refPoints, double expectedDistToCamera)
    {
      blobsMagnification = 1;
      ExpectedToCamera = expectedDistToCamera;
      calibrationTargets = new List<Target>(videoPanel.CalibImagePoints.Count);

      int i=1;
      Size size = videoPanel.NativeVideoSize;

      foreach (PointD p in videoPanel.CalibImagePoints)
      {
        calibrationTargets.Add(new Target((int)p.X + (size.Width/2), (size.Height/2) -(int)p.Y, i++, 0));
      }

      CalibrationPart(refPoints, calibrationTargets);

      if (succeeded)
      {
        rmsError = RmsComputation(refPoints);
        OpticalCenterEstimation();
      }
    }

    /// <summary>
    /// Tries each ordering built by PushTargets. A candidate counts only if its RMS error is under
    /// 20. It then replaces the best when its error is less than half the best error so far, or
    /// when its camera distance is closer to ExpectedToCamera. For example, a first valid candidate
    /// with error 8 is kept (8 &lt; 10); a later one with error 5 and a worse distance is rejected,
    /// since 5 is not below 4. The winning Lv and Cv are restored at the end.
    /// </summary>
    public void Calibrate()
    {
      int maxIterations = referencesIdxs.Count;
      refPoints = new List<PointD>(newRefPoints.Count);

      // Filled with placeholders so the indexed writes below have slots; CalibrationPart reads
      // only the first calibrationTargets.Count entries.
      for (int ncorr = 0; ncorr < newRefPoints.Count; ncorr++)
      {
        refPoints.Add(new PointD(0, 0, 0));
      }

      rmsError = 20;
      double bestExpectedToAxisRmsError = double.MaxValue;
      int bestCalibration = -1;

      VectorD bestVector = null;
      VectorD bestCenter = null;

      for (int query = 0; query < maxIterations; query++)
      {
        int[] corrs = referencesIdxs[query];

        // A correspondence holds one entry a target pushed, which may be fewer than the reference points.
        for (int ncorr = 0; ncorr < corrs.Length; ncorr++)
        {
          refPoints[ncorr] = newRefPoints[corrs[ncorr]];
        }

        CalibrationPart(refPoints, calibrationTargets);

        if (succeeded)
        {
          double rmsErrorCalib = RmsComputation(refPoints);

          if (rmsErrorCalib < 20)
          {
            OpticalCenterEstimation();

            double ExpectedtoAxisRmsError = Math.Abs(Cv.Norm() - ExpectedToCamera);

            if (rmsErrorCalib < rmsError/2 || ExpectedtoAxisRmsError < bestExpectedToAxisRmsError)
            {
              rmsError = rmsErrorCalib;
              bestCalibration = query;
              bestExpectedToAxisRmsError = ExpectedtoAxisRmsError;
              bestVector  = Lv.Copy();
              bestCenter = Cv.Copy();
            }
          }
        }
      }

      // succeeded is set here to whether any candidate was kept, replacing the value left by the
      // last CalibrationPart.
      if(succeeded = bestCalibration >= 0)
      {
        Lv = bestVector;
        Cv = bestCenter;
      }
    }

    /// <summary>
    /// Each target i with pixel (u, v) and 3D point (X, Y, Z) gives two rows: u = (L0X+L1Y+L2Z+L3)
    /// − u(L8X+L9Y+L10Z), and the same for v with L4..L7. The system is solved in least squares
    /// through the normal equations AᵀA·L = AᵀV. With fewer than six targets there are at most ten
    /// equations for eleven unknowns, so AᵀA is singular. refPoints must hold at least points.Count
    /// entries in target order.
    /// </summary>
    private void CalibrationPart(List<PointD> refPoints, List<Target> points)
    {
      succeeded = false;

      MatrixD AAA = new MatrixD(points.Count * 2, 11);
      VectorD VVV = new VectorD(points.Count * 2);

      // Method with all points
      int i = 0, k = 0;

      for (; i < points.Count; i++)
      {
        AAA[k][0] = refPoints[i].X;
        AAA[k][1] = refPoints[i].Y;
        AAA[k][2] = refPoints[i].Z;
        AAA[k][3] = 1;
        AAA[k][4] = AAA[k][5] = AAA[k][6] = AAA[k][7] = 0.0;
        AAA[k][8] = -points[i].x * refPoints[i].X;
        AAA[k][9] = -points[i].x * refPoints[i].Y;
        AAA[k][10] = -points[i].x * refPoints[i].Z;
        VVV[k++] = points[i].x;

        AAA[k][0] = AAA[k][1] = AAA[k][2] = AAA[k][3] = 0.0;
        AAA[k][4] = refPoints[i].X;
        AAA[k][5] = refPoints[i].Y;
        AAA[k][6] = refPoints[i].Z;
        AAA[k][7] = 1;
        AAA[k][8] = -points[i].y * refPoints[i].X;
        AAA[k][9] = -points[i].y * refPoints[i].Y;
        AAA[k][10] = -points[i].y * refPoints[i].Z;
        VVV[k++] = points[i].y;
      }

      MatrixD B = AAA.ATxA();
      Lv = AAA.ATxV(VVV);

      // Lv holds AᵀV going in and is read as the solution only when the solve reports success;
      // otherwise succeeded stays false.
      if (LU.Solve(B, Lv))
      {
        ProjectionMatrix = new MatrixD(3, 4);

        for (int q = 0; q < 2; q++)
        {
          for (int m = 0; m < 4; m++)
          {
            ProjectionMatrix[q][m] = Lv[(q * 4) + m];
          }
        }

        for (int q = 0; q < 3; q++)
        {
          ProjectionMatrix[2][q] = Lv[8 + q];
        }

        // Row 2 is L8, L9, L10, 1, matching the denominator used by the Project methods.
        ProjectionMatrix[2][3] = 1;

        succeeded = true;
      }
    }

    /// <summary>
    /// The camera centre C satisfies P·[C; 1] = 0, so it solves P33·C = −p4, where p4 is the fourth
    /// column. Reads ProjectionMatrix from the last CalibrationPart; Cv changes only when the solve
    /// succeeds.
    /// </summary>
    private void OpticalCenterEstimation()
    {
      MatrixD P_33 = ProjectionMatrix.GetSubMatrix(0,0,3,3);
      VectorD P_col4 = ProjectionMatrix.GetColumn(3);

      P_col4.Scale(-1);

      if (LU.Solve(P_33, P_col4))
      {
        Cv = P_col4;
      }
    }

    /// <summary>
    /// Square root of the mean squared pixel distance between each target and its projected
    /// reference point; refsPoints[i] pairs with calibrationTargets[i]. With no targets the mean is
    /// 0/0, giving NaN.
    /// </summary>
    private double RmsComputation(List<PointD> refsPoints)
    {
      double err = 0.0;

      for (int i = 0; i < calibrationTargets.Count; i++)
      {
        PointF p = Project(refsPoints[i]);
        double x = (double)calibrationTargets[i].x - (double)p.X;
        double y = (double)calibrationTargets[i].y - (double)p.Y;
        err += (x * x) + (y * y);
      }

      err /= calibrationTargets.Count;

      return Math.Sqrt(err);
    }

  }

  /// <summary>
  /// Builds every permutation of 0..n−1 by backtracking, in lexicographic order: n = 3 gives 012,
  /// 021, 102, 120, 201, 210. n = 0 gives no permutations.
  /// </summary>
  public class CombinationBuilder
  {
    int nuElements;
    List<int[]> combinations;
    int[] solution;
    bool[] used;

    public CombinationBuilder(int nbv)
    {
      combinations = new List<int[]>();
      nuElements = nbv;
      used = new bool[nuElements];

      for (int i = 0; i < nuElements; i++)
      {
        used[i] = false;
      }

      solution = new int[nuElements];

      SemiCycle(0);
    }

    public List<int[]> Combinations
    {
      get { return combinations; }
    }

    /// <summary>
    /// Digits are joined with no separator, so [1,0,2] gives 102.
    /// </summary>
    public string ToString(int nuCombi)
    {
      string s = combinations[nuCombi][0].ToString();

      for (int i = 1; i < nuElements; i++)
      {
        s += combinations[nuCombi][i].ToString();
      }

      return s;
    }

    /// <summary>
    /// Places each free value at position col in turn and recurses to fill the next position. Once
    /// the last position is filled it stores a copy, then frees the value to try the next.
    /// </summary>
    private void SemiCycle(int col)
    {
      int i = 0;

      while ((i < nuElements) && ((i = FirstFree(i)) < nuElements))
      {
        used[i] = true;
        solution[col] = i;

        if (col < (solution.Length - 1))
        {
          SemiCycle(col + 1);
        }
        else
        {
          int[] sol = new int[nuElements];
          solution.CopyTo(sol, 0);
          combinations.Add(sol);
        }

        used[i] = false;
        i++;
      }
    }

    /// <summary>
    /// Returns the first unused value at or after i, or used.Length when none is left, which ends
    /// the loop in SemiCycle.
    /// </summary>
    private int FirstFree(int i)
    {
      while ((i < used.Length) && used[i] == true)
      {
        i++;
      }

      return i;
    }

  }

}
