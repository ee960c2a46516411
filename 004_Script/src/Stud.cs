/*
 * Models a stud connector as a grid of matrix items, each with an altitude and an occupied area.
 * Height and width hold the highest row and column index, so the grid has (height + 1) by (width +
 * 1) items. Text input gives height, width and one comma-separated field of entries, and binary
 * input gives two 16-bit sizes followed by two 16-bit values per item. The readers and writers
 * walk the grid in the same order, first index outer and second inner, so items come back in the
 * positions they were written from.
 */
using System.Collections.Generic;
using System.IO;

public class Stud : Connectivity
        {
            private int height;
            private int width;
            /// <summary>
            /// Indexed [0..height, 0..width]; items are created with this Stud passed in, and the
            /// copy constructor sets ParentConn to the new Stud.
            /// </summary>
            private MatrixItem[,] matrixItem;

            public int Height => height;
            public int Width => width;
            public MatrixItem[,] MatrixItems => matrixItem;

            public Stud()
            {
                height = 0;
                width = 0;
                matrixItem = new MatrixItem[0, 0];
            }
            public Stud(string line)
            {
                ConnType = PhysicalT.Stud;
                parseString(line);
            }
            public Stud(Stud original) : base(original)
            {
                height = original.height;
                width = original.width;
                // Each item is rebuilt through the MatrixItem copy constructor and reattached to
                // the new Stud rather than shared with the original.
                matrixItem = new MatrixItem[original.height + 1, original.width + 1];
                for (int i = 0; i < height + 1; ++i)
                {
                    for (int j = 0; j < width + 1; ++j)
                    {
                        matrixItem[i, j] = new MatrixItem(original.matrixItem[i, j]);
                        matrixItem[i, j].ParentConn = this;
                    }
                }
            }
            public Stud(BinaryReader br) : base()
            {
                ConnType = PhysicalT.Stud;
                parseBytes(br);
            }

            private void parseBytes(BinaryReader br)
            {
                base.parseBytes(br);
                // Read as 16-bit values to match the casts in writeBytes.
                height = br.ReadInt16();
                width = br.ReadInt16();
                List<MatrixItem> items = new List<MatrixItem>();

                for (int i = 0; i < height + 1; ++i)
                {
                    for (int j = 0; j < width + 1; ++j)
                    {
                        MatrixItem item = new MatrixItem(this);
                        item.Altitude = br.ReadInt16();
                        item.OccupiedArea = br.ReadInt16();
                        // The outer loop index is stored as ColumnIndex and the inner one as
                        // RowIndex, as in parseMatrixItem.
                        item.ColumnIndex = i;
                        item.RowIndex = j;
                        items.Add(item);
                    }
                }

                // Items go into the array in the order they were read, so item k lands at [k /
                // (width + 1), k % (width + 1)]; with width 2, item k = 3 goes to [1, 0].
                matrixItem = new MatrixItem[height + 1, width + 1];
                int readIndex = 0;
                for (int i = 0; i < height + 1; ++i)
                {
                    for (int j = 0; j < width + 1; ++j)
                    {
                        matrixItem[i, j] = items[readIndex++];
                    }
                }
            }

            private int parseString(string line)
            {
                int readLineIndex = base.parseString(line);

                string[] lineSplit = line.Split(' ');
                height = int.Parse(lineSplit[readLineIndex + 1]);
                width = int.Parse(lineSplit[readLineIndex + 2]);
                // The matrix field is the third token after the base fields.
                parseMatrixItem(width, height, lineSplit[readLineIndex + 3]);
                return 0;
            }

            private void parseMatrixItem(int width, int height, string holeMatrixString)
            {
                string[] holeMatrixStringSplit = holeMatrixString.Split(',');
                int readIndex = 0;
                // The long cast keeps the product from overflowing for large sizes. Too few
                // entries leave an empty 0 by 0 matrix, with height and width set to -1 so that
                // write and writeBytes loop over no items.
                if (holeMatrixStringSplit.Length < (long)(width + 1) * (height + 1))
                {
                    matrixItem = new MatrixItem[0, 0];
                    this.height = -1;
                    this.width = -1;
                    return;
                }
                // Entries are consumed in order, and any beyond (width + 1) * (height + 1) are
                // ignored; height 1 and width 2 take six entries.
                matrixItem = new MatrixItem[height + 1, width + 1];
                for (int i = 0; i < height + 1; ++i)
                {
                    for (int j = 0; j < width + 1; ++j)
                    {
                        MatrixItem tempItem = new MatrixItem(this);
                        // write emits each entry as Altitude:OccupiedArea, the form this parse
                        // receives back.
                        tempItem.parseString(holeMatrixStringSplit[readIndex++]);
                        matrixItem[i, j] = tempItem;
                        tempItem.ColumnIndex = i;
                        tempItem.RowIndex = j;
                    }
                }
            }

            public override string write()
            {
                string additionalString = height.ToString() + " " + width.ToString() + " ";
                for (int i = 0; i < height + 1; ++i)
                {
                    for (int j = 0; j < width + 1; ++j)
                    {
                        additionalString += matrixItem[i, j].Altitude.ToString() + ":" + matrixItem[i, j].OccupiedArea.ToString() + ",";
                    }
                }
                // Substring drops the final separator: the trailing comma after the last entry, or
                // the space after the sizes when the grid is empty at -1 by -1.
                return write(additionalString.Substring(0, additionalString.Length - 1));
            }

            public override byte[] writeBytes()
            {
                MemoryStream memoryStream = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(memoryStream);
                // Sizes and item values are narrowed to short, matching the 16-bit reads in
                // parseBytes.
                bw.Write((short)height);
                bw.Write((short)width);

                for (int i = 0; i < height + 1; ++i)
                {
                    for (int j = 0; j < width + 1; ++j)
                    {
                        bw.Write((short)matrixItem[i, j].Altitude);
                        bw.Write((short)matrixItem[i, j].OccupiedArea);
                    }
                }

                bw.Flush();

                return writeBytes(memoryStream.ToArray());
            }

        }
