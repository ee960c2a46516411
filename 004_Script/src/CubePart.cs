/*
 * Models a cube whose six faces are each plain, stud or hole, at face index 2*axis+sign, where
 * sign 0 is the negative direction. It enumerates every cube whose first five faces take any kind
 * while the +z face is always a hole. Two cubes count as alike when one of 24 rotations carries
 * each face of one onto a face of the other that passes a pluggable comparison rule. The two
 * enumerations group the distinct cubes by plain-face count or by a reference plain layout, and
 * PrintAll logs and writes both groupings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/*
 *      x,y,z => 0,1,2
 *      index => 2*(x,y,z)+sign
 */

[System.Serializable]
public class CubePart
{
    public const int SPlain = 0;
    public const int SStud = 1;
    public const int SHole = 2;

    public int[] m_sides;
    /// <summary>
    /// -1 marks the count as not yet computed; NumPlain fills it on first read and returns the kept
    /// value afterwards.
    /// </summary>
    private int m_numPlain = -1;
    public int NumPlain
    {
        get
        {
            if(m_numPlain < 0)
            {
                m_numPlain = 0;

                foreach (var side in m_sides)
                {
                    if (side == SPlain)
                        m_numPlain++;
                }
            }

            return m_numPlain;
        }
    }

    // index < 5
    CubePart(int [] ss)
    {
        m_sides = new int[6];
        for (int i = 0; i < 5; i++)
        {
            m_sides[i] = ss[i];
        }
        m_sides[5] = SHole;
    }

    /// <summary>
    /// index/2 picks the axis and an even index gives -1, e.g. 4 gives (0,0,-1) and 5 gives
    /// (0,0,1).
    /// </summary>
    Vector3 Index2Point(int index)
    {
        Vector3 v = Vector3.zero;
        var ind = index / 2;

        if (index % 2 == 0)
            v[ind] = -1;
        else
            v[ind] = 1;

        return v;
    }

    /// <summary>
    /// Inverse of Index2Point for a rotated unit vector: the first component with magnitude above
    /// 0.5 picks the axis, which absorbs rounding left by the rotation. For example (0,-1,0) gives
    /// 1*2+0 = 2; a vector with no large component gives 6.
    /// </summary>
    int Point2Index(Vector3 point)
    {
        for (int i = 0; i < 3; i++)
        {
            if (Mathf.Abs(point[i]) > 0.5)
            {
                int sign = 0;
                if (point[i] > 0)
                    sign = 1;

                return i * 2 + sign;
            }
        }

        return 6;
    }

    #region private

    /// <summary>
    /// Each of these six rotations brings a different face direction to +y.
    /// </summary>
    static Quaternion[] BaseRs = {
        Quaternion.AngleAxis(0, Vector3.right),
        Quaternion.AngleAxis(180, Vector3.right),
        Quaternion.AngleAxis(90, Vector3.right),
        Quaternion.AngleAxis(-90, Vector3.right),
        Quaternion.AngleAxis(90, Vector3.forward),
        Quaternion.AngleAxis(-90, Vector3.forward)
    };

    /// <summary>
    /// Quarter turns about y, applied after a BaseRs entry; the 24 products reach every orientation
    /// of the cube.
    /// </summary>
    static Quaternion[] AdditionalRs = {
        Quaternion.AngleAxis(0, Vector3.up),
        Quaternion.AngleAxis(90, Vector3.up),
        Quaternion.AngleAxis(180, Vector3.up),
        Quaternion.AngleAxis(270, Vector3.up)
    };
    #endregion

    private delegate bool SideEqualDelegate(int refCubeSide, int testCubeSide);

    /// <summary>
    /// For each rotation, moves each face direction of refCube, finds the testCube face now sitting
    /// there, and compares the two kinds with compare. Returns true at the first rotation where all
    /// six pass, or false if none does.
    /// </summary>
    static bool Equals(CubePart refCube, CubePart testCube, SideEqualDelegate compare)
    {
        foreach (var r1 in BaseRs)
        {
            foreach (var r2 in AdditionalRs)
            {
                var rotate = r2 * r1;
                var isEqual = true;
                for (int i = 0; i < 6; i++)
                {
                    var p1 = refCube.Index2Point(i);
                    p1 = rotate * p1;
                    var compareIndex = testCube.Point2Index(p1);
                    if (!compare(refCube.m_sides[i], testCube.m_sides[compareIndex]))
                    {
                        isEqual = false;
                        break;
                    }
                }
                if (isEqual)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Tries all 3^5 = 243 fillings of the first five faces and files each under its plain count, 0
    /// to 5; e.g. {0,0,0,0,2} goes to list 4. A candidate is kept only if no cube in that list
    /// matches it under rotation with exact comparison. Checking one list suffices because a
    /// rotation never changes the plain count.
    /// </summary>
    public static List<CubePart>[] CreateUniqueCubePartListByPlainCount()
    {
        List<CubePart>[] CatList = new List<CubePart>[6];
        for (int i = 0; i < 6; i++)
        {
            CatList[i] = new List<CubePart>();
        }

        int[] ss = new int[5];
        for (ss[0] = 0; ss[0] < 3; ss[0]++)
        {
            for (ss[1] = 0; ss[1] < 3; ss[1]++)
            {
                for (ss[2] = 0; ss[2] < 3; ss[2]++)
                {
                    for (ss[3] = 0; ss[3] < 3; ss[3]++)
                    {
                        for (ss[4] = 0; ss[4] < 3; ss[4]++)
                        {
                            int t = 0;
                            for (int k = 0; k < 5; k++)
                            {
                                if (ss[k] == 0)
                                    t++;
                            }

                            var list = CatList[t];

                            CubePart cubeCandidate = new CubePart(ss);

                            bool isEqual = false;
                            foreach (var target in list)
                            {
                                if (Equals(target, cubeCandidate, UniqueEqual))
                                {
                                    isEqual = true;
                                    break;
                                }
                            }

                            if (!isEqual)
                                list.Add(cubeCandidate);
                        }
                    }
                }
            }
        }

        return CatList;
    }

    /// <summary>
    /// Files each of the same 243 candidates under every reference cube with the same plain count
    /// whose plain faces line up with the candidate's under some rotation. Within each list, exact
    /// rotation duplicates are dropped, so a list holds the distinct stud and hole fillings of one
    /// plain layout.
    /// </summary>
    public static List<CubePart>[] CreateUniqueCubePartListByRefCubes()
    {
        List<CubePart>[] CatList = new List<CubePart>[RefCubes.Length];
        for (int i = 0; i < RefCubes.Length; i++)
        {
            CatList[i] = new List<CubePart>();
        }

        int[] ss = new int[5];
        for (ss[0] = 0; ss[0] < 3; ss[0]++)
        {
            for (ss[1] = 0; ss[1] < 3; ss[1]++)
            {
                for (ss[2] = 0; ss[2] < 3; ss[2]++)
                {
                    for (ss[3] = 0; ss[3] < 3; ss[3]++)
                    {
                        for (ss[4] = 0; ss[4] < 3; ss[4]++)
                        {
                            CubePart CubeCandidate = new CubePart(ss);

                            for (int j = 0; j < RefCubes.Length; j++)
                            {
                                if (RefCubes[j].NumPlain == CubeCandidate.NumPlain &&
                                    Equals(RefCubes[j], CubeCandidate, StudHoleEqual))
                                {
                                    bool isEqual = false;
                                    foreach (var target in CatList[j])
                                    {
                                        if (Equals(target, CubeCandidate, UniqueEqual))
                                        {
                                            isEqual = true;
                                            break;
                                        }
                                    }
                                    if (!isEqual)
                                        CatList[j].Add(CubeCandidate);
                                }
                            }
                        }
                    }
                }
            }
        }

        return CatList;
    }
    /// <summary>
    /// Built through the five-side constructor, so each also has a hole on +z; the last entry has
    /// no plain face.
    /// </summary>
    public static CubePart[] RefCubes = new CubePart[] {
        new CubePart(new int[] {0,0,0,0,0}),
        new CubePart(new int[] {0,0,0,0,SHole}),
        new CubePart(new int[] {0,0,0,SHole,0}),
        new CubePart(new int[] {0,0,0,SHole,SHole}),
        new CubePart(new int[] {0,SHole,0,SHole,0}),
        new CubePart(new int[] {0,0,SHole,SHole,SHole}),
        new CubePart(new int[] {0,SHole,SHole,SHole,0}),
        new CubePart(new int[] {0,SHole,SHole,SHole,SHole}),
        new CubePart(new int[] {SHole,SHole,SHole,SHole,SHole}),
    };

    /// <summary>
    /// Face kinds in index order, e.g. RefCubes[1] prints as 0, 0, 0, 0, 2, 2.
    /// </summary>
    public override string ToString()
    {
        string res = "" + m_sides[0];
        for (int i = 1; i < 6; i++)
        {
            res += ", ";
            res += "" + m_sides[i];
        }
        return res;
    }

    #region EqualFunctions
    static bool UniqueEqual(int refCubeSide, int testCubeSide)
    {
        return refCubeSide == testCubeSide;
    }
    /// <summary>
    /// Plain matches only plain, while stud and hole are interchangeable, so only the layout of
    /// plain faces is compared.
    /// </summary>
    static bool StudHoleEqual(int refCubeSide, int testCubeSide)
    {
        if(refCubeSide == SPlain)
            return testCubeSide == SPlain;

        return testCubeSide != SPlain;
    }
    /// <summary>
    /// A plain face on the reference cube matches anything; other faces must match exactly.
    /// </summary>
    static bool RefPlainIgnoreEqual(int refCubeSide, int testCubeSide)
    {
        if (refCubeSide == SPlain)
            return true;

        return refCubeSide == testCubeSide;
    }
    #endregion EqualFunctions

    /// <summary>
    /// Logs each plain-count list size and the total, then builds carriage-return-ended lines for
    /// every reference list. Under Max Cubes, for each cube in the non-final lists, it lists the
    /// final-list cubes that match it when its plain faces are ignored. All lines are written to a
    /// fixed file path.
    /// </summary>
    public static void PrintAll()
    {
        var CatList = CreateUniqueCubePartListByPlainCount();
        var count = 0;
        for (int i = 0; i < 6; i++)
        {
            Debug.Log("!!!! " + i + " count " + CatList[i].Count);
            count += CatList[i].Count;
        }
        Debug.Log("Total: " + count);
        {
            List<string> res = new List<string>();
            res.Add("0:empty, 1:stud, 2:hole\r");
            CatList = CreateUniqueCubePartListByRefCubes();
        
            for (int i = 0; i < RefCubes.Length; i++)
            {
                res.Add("!!!!  " + RefCubes[i] + "  count: " + CatList[i].Count + "\r");
                foreach (var item in CatList[i])
                {
                    res.Add(item + "\r");
                }
            }
        
             res.Add(" \r");
            res.Add(" \r");
            res.Add( "Max Cubes\r");
            var refList = CatList[RefCubes.Length - 1];
            for (int i = 0; i < RefCubes.Length - 1; i++)
            {
                foreach (var cube in CatList[i])
                {
                    res.Add( "Target " + RefCubes[i] + " => " + cube + "\r");
                    foreach (var ref1Cube in refList)
                    {
                        if (Equals(cube, ref1Cube, RefPlainIgnoreEqual))
                        {
                            res.Add(ref1Cube + "\r");
                        }
                    }
                }
            }
        
            System.IO.File.WriteAllLines("/Users/tester/Downloads/Cube.txt", res.ToArray());
        }
    }
}
