/// <summary>
/// Collects what is known about one world cell: a state, a summed normal, which of three depth
/// slots per axis are occupied, and an averaged color, and turns them into a compact string key. A
/// constructor sets the values and combine merges more in, accepting only the same state.
/// NormalDirection derives the dominant axis of the summed normal on first read and caches it, and
/// ToString uses that axis to pick which row of Depth to encode.
/// </summary>
[System.Serializable]
public class WorldInfo
{
  private NormalDirectionT normalDirection = NormalDirectionT.None;
  public NormalDirectionT NormalDirection
  {
    get
    {
      // None doubles as the not-yet-computed marker; once set, the direction stays cached, and
      // later combine calls don't change it.
      if(normalDirection == NormalDirectionT.None)
      {
        normalDirection = GetNormalDirectionT(ref normalVector);
      }
      return normalDirection;
    }
    set => normalDirection = value;
  }

  private UnityEngine.Vector3 normalVector;

  public WorldStateT state;

  public UnityEngine.Color color;
  private int colorCombiningCount = 0;

  public bool[,] Depth; // vector 2 is not serialize-able.


  private NormalDirectionT GetNormalDirectionT(ref UnityEngine.Vector3 normalVector)
  {
    // zero는 NormalDirectionT.None을 의미하므로 default 값으로 사용할 수 없음
    NormalDirectionT axis = NormalDirectionT.None;

    float aimax = UnityEngine.Mathf.Max(normalVector.x, normalVector.y, normalVector.z);
    float aimin = UnityEngine.Mathf.Min(normalVector.x, normalVector.y, normalVector.z);

    // The component with the largest magnitude wins, with ties going to x, then y, then z. For
    // (0.2, -0.9, 0.3) the max is 0.3 and the min -0.9, so aimax becomes -0.9 and the result is
    // YMinus; a zero vector gives XMinus.
    if (UnityEngine.Mathf.Abs(aimax) < UnityEngine.Mathf.Abs(aimin))
    {
      aimax = aimin;
    }

    if (normalVector.x == aimax)
    {
      if (aimax > 0)
      {
        axis = NormalDirectionT.XPlus;
      }
      else
      {
        axis = NormalDirectionT.XMinus;
      }
    }
    else if (normalVector.y == aimax)
    {
      if (aimax > 0)
      {
        axis = NormalDirectionT.YPlus;
      }
      else
      {
        axis = NormalDirectionT.YMinus;
      }
    }
    else if (normalVector.z == aimax)
    {
      if (aimax > 0)
      {
        axis = NormalDirectionT.ZPlus;
      }
      else
      {
        axis = NormalDirectionT.ZMinus;
      }
    }
    return axis;
  }

  public WorldInfo(WorldStateT state)
  {
    this.state = state;
  }

  public WorldInfo(WorldStateT state, UnityEngine.Vector3 normal)
  {
    this.state = state;
    this.normalVector = normal;
  }

  public WorldInfo(WorldStateT state, UnityEngine.Vector3 normal, int[] depth, UnityEngine.Color color)
  {
    this.state = state;
    this.normalVector = normal;


    // Each depth value must be 0, 1 or 2, or the index is out of range.
    Depth = new bool[3, 3];
    Depth[0, depth[0]] = true;
    Depth[1, depth[1]] = true;
    Depth[2, depth[2]] = true;

    this.color = color;
    colorCombiningCount = 1;
  }

  public void combine(WorldStateT state, UnityEngine.Vector3 normalVector, int[] depth, UnityEngine.Color color)
  {
    if (this.state != state) return;

    // Normals are summed, not normalized; only their dominant axis matters later.
    this.normalVector += normalVector;
    if (Depth == null)
    {
      Depth = new bool[3, 3];
    }
    Depth[0, depth[0]] = true;
    Depth[1, depth[1]] = true;
    Depth[2, depth[2]] = true;
    colorCombiningCount++;
    // This is a running average: after the nth sample the old color weighs (n-1)/n and the new one
    // 1/n. A WorldInfo built without a color starts at count 0, so its first combine gives the
    // default color weight 0 and takes the new one fully. The three-argument Color sets alpha to
    // 1.
    float oldWeight = ((float)(colorCombiningCount - 1) / colorCombiningCount);
    float newWeight = (1f - oldWeight);
    this.color = new UnityEngine.Color(this.color.r * oldWeight + color.r * newWeight,
      this.color.g * oldWeight + color.g * newWeight,
      this.color.b * oldWeight + color.b * newWeight);
  }

  public override string ToString()
  {
    switch (NormalDirection)
    {
      default:
      case NormalDirectionT.None:

        return ((int)state).ToString() + ((int)NormalDirection).ToString() + "0";

      case NormalDirectionT.XPlus:
      case NormalDirectionT.XMinus:
        // The third part is a bitmask of the occupied depth slots on the normal's axis, 1, 2 and 4
        // for slots 0, 1 and 2, so slots 0 and 2 give 5; Depth must be non-null here.
        return ((int)state).ToString() + ((int)NormalDirection).ToString() +
          ((Depth[0, 0] ? 1 : 0) + (Depth[0, 1] ? 2 : 0) + (Depth[0, 2] ? 4 : 0)).ToString();

      case NormalDirectionT.YPlus:
      case NormalDirectionT.YMinus:
        return ((int)state).ToString() + ((int)NormalDirection).ToString() +
          ((Depth[1, 0] ? 1 : 0) + (Depth[1, 1] ? 2 : 0) + (Depth[1, 2] ? 4 : 0)).ToString();

      case NormalDirectionT.ZPlus:
      case NormalDirectionT.ZMinus:
        return ((int)state).ToString() + ((int)NormalDirection).ToString() +
          ((Depth[2, 0] ? 1 : 0) + (Depth[2, 1] ? 2 : 0) + (Depth[2, 2] ? 4 : 0)).ToString();
    }
  }

  /// <summary>
  /// The cached direction is not copied; the clone recomputes its direction
  /// from the normal. Depth must not be null, or the copy throws.
  /// </summary>
  public WorldInfo Clone()
  {
    WorldInfo newClone = new WorldInfo(this.state);
    newClone.normalVector = this.normalVector;
    newClone.color = this.color;
    newClone.colorCombiningCount = this.colorCombiningCount;
    newClone.Depth = new bool[3, 3];
    for (int i = 0; i < 3; i++)
    {
      for (int j = 0; j < 3; j++)
      {
        newClone.Depth[i, j] = Depth[i, j];
      }
    }
    return newClone;
  }
}
