/*
 * Models a connector made of a grid of MatrixItem points, sized (height + 1) × (width + 1), where
 * each point holds an altitude code and an occupied area. The sized, copy and parsing paths fill
 * the grid with items whose parent is this Hole. The grid is serialized row by row, both as a
 * comma-separated text form and as a 16-bit binary form. After binary parsing, HoleType is taken
 * from the base SubType.
 */
using System;
using System.IO;
using PriviNex;


public class Hole : Connectivity {

    #region 字段

    private int height;

    private int width;

    /// <summary>
    /// The first index runs 0..height and the second 0..width. Items store them as ColumnIndex and
    /// RowIndex, which MatrixItem turns into z and x offsets of 10 units each.
    /// </summary>
    private MatrixItem[,] matrixItem;

    #endregion 字段

    #region 组件

	public HoleTypeT HoleType { get; set; }
    public int Height { get {
            return height;
        } }
    public int Width { get {
            return width;
        } }
    public MatrixItem[,] MatrixItems { get {
            return matrixItem;
        } }

    #endregion 组件

    #region 函数

    /// <summary>
    /// Leaves an empty 0×0 grid, unlike the sized constructors, which allocate one more row and one
    /// more column than the counts.
    /// </summary>
    public Hole() {
        height = 0;
        width = 0;
        matrixItem = new MatrixItem[0, 0];
    }

    public Hole(int height, int width) {
        this.ConnType = PhysicalT.Hole;
        this.height = height;
        this.width = width;
        // Example: height 2 and width 3 give a 3×4 grid of 12 items.
        this.matrixItem = new MatrixItem[height + 1,width + 1];
        for(int i = 0; i < this.height + 1; i++) {
            for(int j = 0; j < this.width + 1; j++) {
                this.matrixItem[i,j] = new MatrixItem(this);
            }
        }

    }

    public Hole(string line) {
        this.ConnType = PhysicalT.Hole;
        this.parseString(line);
    }

    public Hole(Hole original) : base(original) {
        this.height = original.height;
        this.width = original.width;
        this.matrixItem = new MatrixItem[original.height + 1,original.width + 1];
        this.HoleType = original.HoleType;
        for(int i = 0; i < this.height + 1; i++) {
            for(int j = 0; j < this.width + 1; j++) {
                this.matrixItem[i,j] = new MatrixItem(original.matrixItem[i,j]);
                // Each copied item is re-pointed to this copy, so its parent-derived properties
                // read the new Hole and not the original.
                this.matrixItem[i,j].ParentConn = this;
            }
        }

    }

    public Hole(BinaryReader br) {
        this.ConnType = PhysicalT.Hole;
        this.parseBytes(br);
    }

    #endregion 函数

    #region 方法

    private void parseBytes(BinaryReader br) {
        base.parseBytes(br);
        this.height = br.ReadInt16();
        this.width = br.ReadInt16();
        // Items are read row by row as pairs of 16-bit values, altitude then occupied area, the
        // same order writeBytes uses.
        this.matrixItem = new MatrixItem[this.height + 1, this.width + 1];
        for(int i = 0; i < this.height + 1; i++) {
            for(int j = 0; j < this.width + 1; j++) {
                this.matrixItem[i,j] = new MatrixItem(this);
                this.matrixItem[i,j].Altitude = br.ReadInt16();
                this.matrixItem[i,j].OccupiedArea = br.ReadInt16();
                this.matrixItem[i,j].ColumnIndex = i;
                this.matrixItem[i,j].RowIndex = j;
            }
        }
        // SubType is filled by base.parseBytes, so this cast must come after that call.
        this.HoleType = (HoleTypeT)this.SubType;
    }

    private int parseString(string line) {
        int retValue = base.parseString(line);
        var splits = line.Split(' ');
        this.height = int.Parse(splits[retValue + 1]);
        this.width = int.Parse(splits[retValue + 2]);
        // The matrix token is one comma-joined string. Width is passed before height to match
        // parseMatrixItem's parameter order.
        this.parseMatrixItem(this.width, this.height , splits[retValue + 3]);
        return 0;
    }

    /// <summary>
    /// 解析矩阵数据
    /// </summary>
    /// <param name="holeMatrixString">矩阵数据</param>
    private void parseMatrixItem(int width, int height, string holeMatrixString) {
        this.matrixItem = new MatrixItem[height + 1,width + 1];
        var one_Line_Sub_splits = holeMatrixString.Split(',');
        var hole_subIndex = 0;
        // With too few entries the method returns after allocating the grid, so every cell stays
        // null.
        if(one_Line_Sub_splits.Length < (width + 1) * (height + 1)) {
            return;
        }
        for(int i = 0; i < height + 1; i++) {
            for(int j = 0; j < width + 1; j++) {
                MatrixItem matrixItem = new MatrixItem(this);
                matrixItem.parseString(one_Line_Sub_splits[hole_subIndex++]);
                this.matrixItem[i,j] = matrixItem;
                matrixItem.ColumnIndex = i;
                matrixItem.RowIndex = j;
            }
        }
    }

    public override string write() {
        string holeMatrixString = this.height.ToString() + " " + this.width.ToString() + " ";
        for(int i = 0; i < this.height + 1; i++) {
            for(int j = 0; j < this.width + 1; j++) {
                // Each cell is written as altitude:area followed by a comma, and the trailing
                // comma is cut off before the text goes to base.write.
                holeMatrixString += (this.matrixItem[i,j].Altitude.ToString()
                + ":" + this.matrixItem[i,j].OccupiedArea.ToString() + ",");
            }
        }
        return base.write(holeMatrixString.Substring(0, holeMatrixString.Length - 1));
    }

    public override byte[] writeBytes() {
        var ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        bw.Write((short)this.height);
        bw.Write((short)this.width);
        for(int i = 0; i < this.height + 1; i++) {
            for(int j = 0; j < this.width + 1; j++) {
                // Values are cast to 16 bits, so anything outside the short range does not
                // round-trip.
                bw.Write((short)this.matrixItem[i,j].Altitude);
                bw.Write((short)this.matrixItem[i,j].OccupiedArea);
            }
        }
        bw.Flush();
        return base.writeBytes(ms.ToArray());
    }
    #endregion 方法
}
