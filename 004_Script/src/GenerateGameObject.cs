/*
 * Builds a grid of cubes by merging batches of ten prefab meshes into one mesh each under a shared
 * parent, placing up to 100 batches per call. Once the batch count passes totalNum, it runs static
 * batching on the parent. globalDrawCallCnt counts placed batches and becomes -1 once batching is
 * done, which stops further placement.
 */
using UnityEngine;

/*
 * Merge 10 pcs cube.
 * [Case 1] Create Gameobject to execute merging process. And execute static batching.
 */
public class GenerateGameObject : MonoBehaviour
{
    public GameObject CubePreFab;

    // [Case 1]
    public Transform m_parentTr;
    int totalNum = 10000;
    const int mergedCube = 10;

    int globalDrawCallCnt;
    int sqrtTotalNum;
    int x;
    int y;

    // Start is called before the first frame update
    void Start()
    {
        // 10000 batches of 10 cubes gives sqrt(100000) = 316, so columns hold about 316 cubes,
        // starting at y = -158.
        sqrtTotalNum = (int)Mathf.Sqrt(totalNum * mergedCube);
        y = -sqrtTotalNum / 2;
    }

    void DrawByGameObject()
    {
        if(Input.GetKey(KeyCode.RightArrow))
        {
            // Holding right arrow resumes counting from the old total and raises the total by ten,
            // so placement continues until the count passes the new total.
            globalDrawCallCnt = totalNum;
            totalNum += mergedCube;
        }

        for (int j = 0; j < 100; j++)
        {
            // draw call does not to increase
            if (globalDrawCallCnt == -1)
                break;

            // draw all cube
            if (globalDrawCallCnt > totalNum)
            {
                StaticBatchingUtility.Combine(m_parentTr.gameObject);
                globalDrawCallCnt = -1;
                return;
            }

            int i = 0;

            GameObject mergedObj = Instantiate(CubePreFab);
            mergedObj.transform.SetParent(m_parentTr);
            MeshFilter mergedMeshFilter = mergedObj.GetComponent<MeshFilter>();
            CombineInstance[] combine = new CombineInstance[mergedCube];

            // A new column starts once the cubes placed reach x columns' worth: after 32 batches,
            // 10*32/316 = 1 >= 1, so x becomes 2 and y goes back to the bottom.
            if (mergedCube * globalDrawCallCnt / sqrtTotalNum >= x)
            {
                x++;
                y = -sqrtTotalNum / 2;
            }

            for (i = 0; i < mergedCube; i++)
            {
                GameObject mesh = Instantiate(CubePreFab);
                combine[i].mesh = mesh.GetComponent<MeshFilter>().sharedMesh;

                combine[i].transform = Matrix4x4.TRS(new Vector3(x, y++, 0),
                                                    Quaternion.identity, Vector3.one);
                // Only the shared mesh and the transform are kept, so the temporary instance can
                // go.
                Destroy(mesh);
            }

            Mesh mergedMesh = new Mesh();
            mergedMesh.CombineMeshes(combine);
            mergedMeshFilter.mesh = mergedMesh;

            globalDrawCallCnt++;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }


}
