using System;
using System.Drawing;
using System.Windows.Forms;

  /// <summary> 
  /// Control that keeps a fixed height. 
  /// </summary>
  public sealed class FixedHeightControl : StyledControlBase
  {
    /// <summary>
    /// Valid values are -1 or 2 and above; SetFixedHeight rejects anything else.
    /// </summary>
    private int minimumLineNum = 2;	// the fixed height, or -1 when the height is not fixed
    /// <summary> 
    /// default constructor 
    /// </summary> 
    public FixedHeightControl()
    {
      SetTabStop(false);
    }

    /// <summary>
    /// GetFixedHeight: to get the fixed height of the control
    /// </summary>
    public int GetFixedHeight()
    {
      int Result = this.minimumLineNum;
      return Result;
    }

    /// <summary>
    /// SetFixedHeight: to set the fixed height of the control, at least 2 or -1
    /// </summary>
    /// <param name="value"></param>
    public void SetFixedHeight(int value)
    {
	    // Values 0, 1 and negatives other than -1 are refused before any state changes.
	    if(value < 2 && value != -1)
	    {
		    throw new InvalidOperationException(StringLookup.fi(2068687344) + 2.ToString() + StringLookup.fi(2068687341));
	    }
	    this.minimumLineNum = value;
	    if(this.minimumLineNum != -1)
	    {
		    // Applying the new height at once goes through SetBoundsCore, which forces the same
		    // value.
		    this.Height = this.minimumLineNum;
	    }
    }

    /// <summary> 
    /// Gets the parameters for creating the control. 
    /// </summary> 
    protected override CreateParams CreateParams
    {
      get
      {
        CreateParams cp = base.CreateParams;
		cp.ClassName = StringLookup.fi(2068687125);
	    cp.Style = 0x50000010;
        return cp;
      }
    }

    /// <summary>
    /// SetBoundsCore: override the sizing functions 
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="specified"></param>
    protected override  void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
    {
      // keeps the fixed height, otherwise the height is at least 2
	if(this.minimumLineNum != -1)
	    height = this.minimumLineNum;
	else
	{
	  // With no fixed height, a request below 2 is raised to 2, so a height of 0 becomes 2.
	  if(height < 2)
	  {
	    height = 2;
	  }
	}
	base.SetBoundsCore(x, y, width, height, specified);
    }

    /// <summary>
    /// AdjustWidth: to set the width of the control 
    /// </summary>
    /// <param name="valWidth"></param>
    public void AdjustWidth(int valWidth)
    {
      Point ptLocation;		// Location of the control
	int iNewWidth;			// New width = Width of top form - valWidth - Location.X of the control;

      // FindForm returns null when the control is not on a form, so this needs the control placed
      // first.
      iNewWidth = this.FindForm().Width - valWidth;
	ptLocation = this.Location;
	// Example: form width 500, valWidth 20, Location.X 30 gives a width of 450.
	iNewWidth = iNewWidth - ptLocation.X;
	this.Width = iNewWidth;
    }
  }
