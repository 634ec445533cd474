/// <summary>
/// Holds two 2D points inside the four coordinate fields that the nested DualPositionState inherits
/// from Bounds2, and gives the outer abstract base two public settings. The primary point lives in
/// X (its x) and Height (its y), and the secondary point lives in Width (its x) and Y (its y).
/// Every numbered primary setter and getter, and the PrimaryPosition property, use that one
/// X/Height pair; the secondary members use the Width/Y pair in the same way. The numbered variants
/// therefore share one stored point per role, and the latest write wins. The outer CoordinateHolder
/// carries only DefaultLimit and StatusText, and it can be created only through a subclass.
/// </summary>
public abstract class CoordinateHolder
{
  /// <summary>
  /// Public, writable field set to 200 by its initialiser before the constructor body runs. A
  /// subclass or any caller may overwrite it at any time.
  /// </summary>
  public int DefaultLimit = 200;
  /// <summary>
  /// Starts as "OK" for every new instance. Because the field is public and writable, it can be
  /// replaced afterwards from outside the class.
  /// </summary>
  public string StatusText = "OK";

  /// <summary>
  /// Protected, with an empty body, so the only way to get an instance is to construct a derived
  /// class; the field initialisers above still run first.
  /// </summary>
  protected CoordinateHolder()
  {
  }

  /// <summary>
  /// A nested type that derives from Bounds2, not from CoordinateHolder, so it needs no outer
  /// instance and does not inherit DefaultLimit or StatusText. It repurposes the inherited X, Y,
  /// Width and Height as two independent points rather than as a box, so Width and Height may hold
  /// any coordinate value here.
  /// </summary>
  public class DualPositionState : Bounds2
  {
    /// <summary>
    /// Stores the point's x in X and its y in Height, and leaves Width and Y untouched. For
    /// example, passing (3, 7) sets X = 3 and Height = 7, and a later GetPrimaryPosition1 returns
    /// (3, 7).
    /// </summary>
    public void SetPrimaryPosition1(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    /// <summary>
    /// Writes exactly the same X/Height pair as SetPrimaryPosition1, so it replaces whatever point
    /// that method stored rather than keeping a second one.
    /// </summary>
    public void SetPrimaryPosition2(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    /// <summary>
    /// Secondary point: the x component goes to Width and the y component goes to Y, and X and
    /// Height keep their values. Passing (5, 2) gives Width = 5 and Y = 2.
    /// </summary>
    public void SetSecondaryPosition1(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public void SetSecondaryPosition2(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    /// <summary>
    /// Builds a fresh vector from X and Height, so changing the returned value afterwards does not
    /// write back into this object.
    /// </summary>
    public OnlineMapsVector2d GetPrimaryPosition1()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    /// <summary>
    /// Like every numbered primary setter, it overwrites the shared X/Height pair. After
    /// SetPrimaryPosition1((1, 1)) then SetPrimaryPosition3((4, 9)), any primary getter returns (4,
    /// 9).
    /// </summary>
    public void SetPrimaryPosition3(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetSecondaryPosition3(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition2()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetSecondaryPosition4(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public void SetPrimaryPosition4(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    /// <summary>
    /// Reads Width as x and Y as y, the same pair that every numbered secondary setter and the
    /// SecondaryPosition setter write.
    /// </summary>
    public OnlineMapsVector2d GetSecondaryPosition1()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public void SetSecondaryPosition5(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public void SetPrimaryPosition5(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    /// <summary>
    /// The two assignments are independent, so their order does not matter, and a primary write
    /// never disturbs a secondary point already stored.
    /// </summary>
    public void SetPrimaryPosition6(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition2()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    /// <summary>
    /// Returns the same value as every other secondary getter, because they all read the one
    /// Width/Y pair.
    /// </summary>
    public OnlineMapsVector2d GetSecondaryPosition3()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetSecondaryPosition4()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public void SetSecondaryPosition6(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition3()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetPrimaryPosition7(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition8(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition5()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public void SetSecondaryPosition7(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    /// <summary>
    /// Overwrites X and Height; if the secondary point was set to (5, 2) beforehand, it stays (5,
    /// 2).
    /// </summary>
    public void SetPrimaryPosition9(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetSecondaryPosition8(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition4()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetSecondaryPosition9(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition5()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetSecondaryPosition10(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public void SetSecondaryPosition11(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    /// <summary>
    /// Same X/Height target as the other numbered primary setters.
    /// </summary>
    public void SetPrimaryPosition10(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition11(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition6()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public void SetPrimaryPosition12(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition7()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetPrimaryPosition6()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetSecondaryPosition12(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public void SetPrimaryPosition13(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition14(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition8()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetPrimaryPosition7()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetPrimaryPosition15(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition16(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition17(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    /// <summary>
    /// A property that reads and writes the same Width/Y pair as the numbered secondary methods.
    /// Assigning (6, 8) here makes every GetSecondaryPositionN return (6, 8).
    /// </summary>
    public OnlineMapsVector2d SecondaryPosition
    {
      get
      {
        return new OnlineMapsVector2d(this.Width, this.Y);
      }
      set
      {
        this.Width = value.x;
        this.Y = value.y;
      }
    }

    public OnlineMapsVector2d GetPrimaryPosition8()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition9()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetSecondaryPosition9()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    /// <summary>
    /// Empty body, so the four inherited fields keep whatever Bounds2 gives them until a setter
    /// runs; reading a point before any write returns those starting values.
    /// </summary>
    public DualPositionState()
    {
    }

    /// <summary>
    /// Writes Width and Y, so it replaces the point any other secondary setter or the
    /// SecondaryPosition setter stored.
    /// </summary>
    public void SetSecondaryPosition13(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition10()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetSecondaryPosition11()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetPrimaryPosition10()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition11()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetPrimaryPosition18(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition19(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition12()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetSecondaryPosition13()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    /// <summary>
    /// Primary write again; the number in the name selects no separate slot.
    /// </summary>
    public void SetPrimaryPosition20(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition12()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition13()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    /// <summary>
    /// A write here is seen by every secondary getter, whichever number it has.
    /// </summary>
    public void SetSecondaryPosition14(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition14()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetPrimaryPosition21(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition14()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public void SetSecondaryPosition15(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition15()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public void SetSecondaryPosition16(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition16()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetPrimaryPosition15()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetSecondaryPosition17()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    /// <summary>
    /// Stores x in X and y in Height, exactly like the PrimaryPosition setter below.
    /// </summary>
    public void SetPrimaryPosition22(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition23(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition16()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetPrimaryPosition24(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetSecondaryPosition17(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition17()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetPrimaryPosition25(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition26(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    /// <summary>
    /// No check is made on the incoming values, so any coordinate, negative or large, is stored as
    /// given.
    /// </summary>
    public void SetPrimaryPosition27(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetSecondaryPosition18(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition18()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetPrimaryPosition28(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    /// <summary>
    /// Reads Width and Y, so after SetSecondaryPosition19((2, 3)) this returns (2, 3).
    /// </summary>
    public OnlineMapsVector2d GetSecondaryPosition18()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetSecondaryPosition19()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetSecondaryPosition20()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public void SetSecondaryPosition19(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public void SetPrimaryPosition29(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition19()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition20()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetSecondaryPosition20(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public void SetSecondaryPosition21(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    /// <summary>
    /// Builds a new vector from X and Height each time it is called.
    /// </summary>
    public OnlineMapsVector2d GetPrimaryPosition21()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition22()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetSecondaryPosition21()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public void SetPrimaryPosition30(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition23()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetSecondaryPosition22()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetPrimaryPosition24()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetSecondaryPosition23()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    /// <summary>
    /// Secondary write; X and Height remain as they were.
    /// </summary>
    public void SetSecondaryPosition22(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public void SetPrimaryPosition31(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetSecondaryPosition23(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition25()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetSecondaryPosition24(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition26()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetSecondaryPosition24()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetSecondaryPosition25()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public void SetPrimaryPosition32(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition27()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition28()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    /// <summary>
    /// Read/write access to the primary point: the getter pairs X with Height, and the setter
    /// splits the value back into those two fields. Assigning (1, 2) and then calling
    /// GetPrimaryPosition30 yields (1, 2).
    /// </summary>
    public OnlineMapsVector2d PrimaryPosition
    {
      get
      {
        return new OnlineMapsVector2d(this.X, this.Height);
      }
      set
      {
        this.X = value.x;
        this.Height = value.y;
      }
    }

    public void SetPrimaryPosition33(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetSecondaryPosition26()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    /// <summary>
    /// Any later secondary write leaves this stored primary point as it is.
    /// </summary>
    public void SetPrimaryPosition34(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition29()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition30()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition31()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition32()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition33()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetSecondaryPosition27()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }

    public OnlineMapsVector2d GetPrimaryPosition34()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition35()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public OnlineMapsVector2d GetPrimaryPosition36()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    /// <summary>
    /// Returns the current X/Height pair, the same value every primary getter would return at this
    /// moment.
    /// </summary>
    public OnlineMapsVector2d GetPrimaryPosition37()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    public void SetPrimaryPosition35(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition36(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition37(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public OnlineMapsVector2d GetPrimaryPosition38()
    {
      return new OnlineMapsVector2d(this.X, this.Height);
    }

    /// <summary>
    /// Width takes the x component and Y takes the y component, matching SecondaryPosition.
    /// </summary>
    public void SetSecondaryPosition25(OnlineMapsVector2d position)
    {
      this.Width = position.x;
      this.Y = position.y;
    }

    public void SetPrimaryPosition38(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    public void SetPrimaryPosition39(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    /// <summary>
    /// Like every numbered primary setter, it replaces the primary point written by the others.
    /// </summary>
    public void SetPrimaryPosition40(OnlineMapsVector2d position)
    {
      this.X = position.x;
      this.Height = position.y;
    }

    /// <summary>
    /// Builds its result from Width and Y, the secondary point's storage.
    /// </summary>
    public OnlineMapsVector2d GetSecondaryPosition28()
    {
      return new OnlineMapsVector2d(this.Width, this.Y);
    }
  }
}
