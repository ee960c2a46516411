/*
 * Models a slider connector with a travel length, start and end caps, a cylindrical flag and
 * optional spring values and tag, and works out how far one slider may sit along another. The text
 * form stores the length divided by 25, while the binary form holds the caps, length and
 * cylindrical flag. getProjectedDistance does the core work: it measures the signed distance along
 * the target slider, rejects positions outside the allowed travel or past a cap, and clamps the
 * rest. The transform tests call it with a small negative tolerance, while screen-based placement
 * uses a tolerance of 4 so nearby positions snap onto a valid stop before a strict recheck.
 */
using System.IO;
using Studio.Common;
using UnityEngine;

public class Slider : Connectivity
        {
            public bool IsStartCapped { get; private set; }
            public bool IsEndCapped { get; private set; }
            public override float Length => length;
            public bool IsCylindrical { get; private set; }
            public float[] Spring { get; private set; }
            public string Tag { get; private set; }

            private float length;

            public Slider()
            {
                IsStartCapped = false;
                IsEndCapped = false;
                length = 0;
            }
            public Slider(string line)
            {
                //Parse string to construct this connectivity object.

                ConnType = PhysicalT.Slider;
                parseString(line);
            }
            public Slider(Slider original) : base(original)
            {
                IsStartCapped = original.IsStartCapped;
                IsEndCapped = original.IsEndCapped;
                length = original.length;
                IsCylindrical = original.IsCylindrical;
                // The copy refers to the same Spring array instance as the original rather than a
                // new one.
                Spring = original.Spring;
                Tag = original.Tag;
            }
            public Slider(BinaryReader br) : base()
            {
                ConnType = PhysicalT.Slider;
                parseBytes(br);
            }

            private void parseBytes(BinaryReader br)
            {
                base.parseBytes(br);
                IsStartCapped = br.ReadBoolean();
                IsEndCapped = br.ReadBoolean();
                length = br.ReadSingle();
                IsCylindrical = br.ReadBoolean();
            }

            private int parseString(string line)
            {
                int readLineIndex = base.parseString(line);
                string[] lineSplit = line.Split(' ');
                // Each flag is true only for the integer 1; any other integer gives false.
                IsStartCapped = int.Parse(lineSplit[readLineIndex + 1]) == 1 ? true : false;
                IsEndCapped = int.Parse(lineSplit[readLineIndex + 2]) == 1 ? true : false;
                // Text lengths are 25 times smaller than stored ones: a token of 2 gives a length
                // of 50, and write divides by 25 to give 2 back.
                length = float.Parse(lineSplit[readLineIndex + 3]) * 25f;
                IsCylindrical = int.Parse(lineSplit[readLineIndex + 4]) == 1 ? true : false;
                if (IsCylindrical)
                    Debug.Log(line);
                // Spring values (one field of comma separated numbers) and then a tag may follow,
                // before the file name that ends the line.
                for (int i = readLineIndex + 5; i < lineSplit.Length - 1; i++)
                {
                    // Tokens from the fifth after the base fields up to, but not including, the
                    // last one are scanned. The first token whose first comma part parses as a
                    // number, while neither Spring nor Tag is set, becomes Spring, and every other
                    // token overwrites Tag. So "0.5,1.2 bar" gives Spring [0.5, 1.2] and Tag
                    // "bar".
                    if (Spring == null && Tag == null && float.TryParse(lineSplit[i].Split(',')[0], out _))
                        Spring = System.Array.ConvertAll(lineSplit[i].Split(','), float.Parse);
                    else
                        Tag = lineSplit[i];
                }
                return 0;
            }
            #region Slider Connect Check

            public override bool isConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
            {
                if (!isConnectable(toConn))
                {
                    return false;
                }

                double angleTh = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);

                float dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
                if (dot < angleTh && dot > -angleTh)
                {
                    return false;
                }
                return true;
            }

            public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
            {
                if (!isConnectable(toConn))
                {
                    return false;
                }
                float dot = Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector);
                if (dot < 0.00001f && dot > -0.00001f)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Works out where this slider should sit along toConn and returns it in outDistance;
            /// the caller places this slider's point at toConn.Position minus outDistance along
            /// toConn's direction. A negative offset narrows every tolerance window slightly, while
            /// a positive one widens it so nearby positions snap to the nearest stop. The first cap
            /// rule that matches decides the result.
            /// </summary>
            private bool getProjectedDistance(Matrix4x4 testTransformOfPart, IConnectivity toConn, out float outDistance, float offset = -0.001f)
            {
                outDistance = 0;

                if (!isConnectable(toConn))
                {
                    return false;
                }

                Slider toSlider = (Slider)toConn;

                float dotParallel = Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector);
                if (dotParallel < 0.00001f && dotParallel > -0.00001f)
                {
                    return false;
                }

                // dot is the signed distance from this slider's point, under the trial transform,
                // to toConn's point measured along toConn's direction, rounded to two decimals, so
                // 3.14159 becomes 3.14.
                float dot = Vector3.Dot(toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition), toConn.DirectionVector);
                dot = Mathf.Round(dot * 100) / 100f;

                // Same-direction case, where valid values run from -Length to toSlider.length,
                // adjusted by offset. With toSlider.length 50, Length 25 and offset 4, a dot of 52
                // is kept and clamped to 50 further down, while the default offset rejects it.
                if (dotParallel > 0)
                {
                    //完全插入两块插件中的插入距离判断
                    if (dot > toSlider.length + offset || dot < -this.Length - offset)
                    {
                        return false;
                    }

                    // With the default negative offset any positive dot fails this start cap test;
                    // with offset 4, a dot in (0, 4] snaps to 0.
                    if (IsStartCapped && dot > 0)
                    {
                        if (dot > offset)
                        {
                            return false;
                        }
                        else
                        {
                            outDistance = 0;
                            return true;
                        }
                    }

                    // An end cap on this slider keeps its far end from stopping short of the
                    // target's end: with the default offset any shortfall fails, and within offset
                    // 4 it snaps to toSlider.length - length so both ends line up.
                    if (IsEndCapped && dot + length < toSlider.length)
                    {
                        if (dot + length < toSlider.length - offset)
                        {
                            return false;
                        }
                        else
                        {
                            outDistance = toSlider.length - length;
                            return true;
                        }
                    }

                    // Same start cap rule for the target slider: a negative dot always fails with
                    // the default offset, and snaps to 0 when within offset 4.
                    if (toSlider.IsStartCapped && dot < 0)
                    {
                        if (dot < -offset)
                        {
                            return false;
                        }
                        else
                        {
                            outDistance = 0;
                            return true;
                        }
                    }

                    // The target's end cap keeps this slider's far end from passing the target's
                    // end, snapping to the same aligned value.
                    if (toSlider.IsEndCapped && dot + length > toSlider.Length)
                    {
                        if(dot + length > toSlider.Length + offset)
                        {
                            return false;
                        }
                        else
                        {
                            outDistance = toSlider.length - length;
                            return true;
                        }
                    }
                    // With no cap involved, values beyond either end of the range are clamped to
                    // it.
                    if(dot > toSlider.length)
                    {
                        outDistance = toSlider.length;
                        return true;
                    }
                    if(dot < -Length)
                    {
                        outDistance = -Length;
                        return true;
                    }
                }
                else
                {
                    //完全插入两块插件中的插入距离判断
                    if (dot > length + toSlider.length + offset || dot < -offset)
                    {
                        return false;
                    }
                    // In the opposite-direction case, the window just tested runs from 0 to length
                    // + toSlider.length, adjusted by offset, and the cap rules below snap to
                    // toSlider.Length or length instead; lengths 25 and 50 give a range of 0 to
                    // 75.
                    if (IsStartCapped && dot < toSlider.Length)
                    {
                        if (dot < toSlider.Length - offset)
                        {
                            return false;
                        }
                        else
                        {
                            outDistance = toSlider.length;
                            return true;
                        }
                    }
                    if (IsEndCapped && dot > length)
                    {
                        if (dot - length > offset)
                        {
                            return false;
                        }
                        else
                        {
                            outDistance = length;
                            return true;
                        }
                    }
                    if (toSlider.IsStartCapped && dot < length)
                    {
                        if (dot < -offset + length)
                        {
                            return false;
                        }
                        else
                        {
                            outDistance = length;
                            return true;
                        }
                    }
                    if (toSlider.IsEndCapped && dot > toSlider.Length)
                    {
                        if (dot > toSlider.Length + offset)
                        {
                            return false;
                        }
                        else
                        {
                            outDistance = toSlider.Length;
                            return true;
                        }
                    }
                    if (dot > length + toSlider.length)
                    {
                        outDistance = length + toSlider.length;
                        return true;
                    }
                    if (dot < 0)
                    {
                        outDistance = 0;
                        return true;
                    }
                }
                outDistance = dot; 
                return true;
            }

            public override bool isConnectableWithTransform(IConnectivity toConn)
            {
                //Check position first
                if (!isConnectable(toConn))
                {
                    return false;
                }

                //With the offset of the two slider in the same line, the deviation in paralle direction is within a small range.
                float dotOffsetDirection = Vector3.Dot(DirectionVector, (Position - toConn.Position).normalized);
                // Positions more than 0.001 apart must lie along the slider axis, with the
                // normalized offset having an absolute dot of at least 0.9 with this direction.
                // Coincident positions skip this test.
                if ((Position - toConn.Position).magnitude > 0.001f && Mathf.Abs(dotOffsetDirection) < 0.9f)
                {
                    return false;
                }

                //Check rotation
                float dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
                // Directions must be within an absolute dot of 0.9 of parallel or opposite.
                if(Mathf.Abs(dot) < 0.90f)
                {
                    return false;
                }

                float dist = 0f;

                return getProjectedDistance(ParentPart.TransformMatrix, toConn, out dist);
            }

            public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
            {
                //Check position first
                float dist = 0f;

                bool hasInte = getProjectedDistance(testTransformOfPart, toConn, out dist);
                return hasInte;
            }

            public override ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthDiff, 
                Matrix4x4 parentPartInitialTransform, IConnectivity toConn)
            {
                ConnectivityTestResult result = new ConnectivityTestResult();
                result.ConnFrom = this;
                result.ConnTo = toConn;
                result.IsSuccess = true;

                Slider slider = toConn as Slider;

                Quaternion quaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentPartInitialTransform);
                Quaternion newRotation = getRotationForConnection(quaternion, slider) * quaternion;

                //Same Rotation, calculate estimated position.
                Vector3 pointAtScreenDepth = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(parentPartInitialTransform.MultiplyPoint3x4(LocalPosition));
                // Both the slider point and the operation matrix are taken into world space by
                // applying ParentCombinedTransformMatrix on top of the part's initial transform.
                Matrix4x4 CurrentMatrixForOperation = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * parentPartInitialTransform;

                //Mouse position will be stable
                Vector3 screenPosition = camera.WorldToScreenPoint(pointAtScreenDepth);
                // Shifting the screen depth by screenDepthDiff and converting back gives a world
                // point; its difference from the original point is added to the matrix
                // translation, moving the part by that amount.
                screenPosition.z -= screenDepthDiff;

                //We currently only care about offset in Projected world position because offset in depth makes no sense.
                Vector3 opPartProjectedPositionDiff = (Vector3)CurrentMatrixForOperation.GetColumn(3) + (camera.ScreenToWorldPoint(screenPosition) - pointAtScreenDepth);
                
                CurrentMatrixForOperation.SetColumn(3, new Vector4(opPartProjectedPositionDiff.x, opPartProjectedPositionDiff.y, opPartProjectedPositionDiff.z, 1));

                CurrentMatrixForOperation = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse * CurrentMatrixForOperation;

                float dist;
                // Offset 4 lets a drag land up to 4 units outside a valid stop and still snap onto
                // it; dist is then the snapped distance.
                bool connected = getProjectedDistance(CurrentMatrixForOperation, slider, out dist, 4f);
                if (!connected)
                {
                    result.IsSuccess = false;
                    return result;
                }

                Vector3 vectorOffset = slider.DirectionVector * dist;

                // Places this slider's point dist units back from slider.Position along the target
                // direction, matching the distance getProjectedDistance measures.
                Vector3 newPosition = slider.Position - vectorOffset - newRotation * LocalPosition;
                result.NewTransform = Matrix4x4.TRS(newPosition, newRotation, Vector3.one);

                if (!isConnectableWithTransform(result.NewTransform, toConn))
                {
                    result.IsSuccess = false;
                }
                else
                {
                    //SubModel will combine all the transform of it's parent as new matrix, calculate it back.
                    result.NewTransform = result.NewTransform * parentPartInitialTransform.inverse;
                }
                return result;
            }

            public override ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset)
            {
                ConnectivityTestResult result = new ConnectivityTestResult();
                result.ConnFrom = this;
                result.ConnTo = toConn;

                // If the rotation test fails, the result is returned without IsSuccess or
                // NewTransform being set here.
                if (!isConnectableWithRotation(toConn))
                {
                    return result;
                }

                Quaternion quaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(this.ParentPart.TransformMatrix);
                Quaternion newRotation = getRotationForConnection(quaternion, toConn as Slider) * quaternion;
                
                // fromOffset is a world offset turned into the part's unrotated frame and added to
                // the local point; after rotation by newRotation, that shifted point lands on
                // toConn.Position + toOffset.
                Matrix4x4 newTransformMatrix = Matrix4x4.TRS(toConn.Position + toOffset - newRotation * (LocalPosition + Quaternion.Inverse(quaternion) * fromOffset), newRotation, Vector3.one);
                result.IsSuccess = true;
                result.NewTransform = newTransformMatrix;
                return result;
            }

            public override Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
            {
                Slider toSlider = toConn as Slider;
                Vector3 directionVector = initialPartQuaternion * LocalDirectionVector;
                Quaternion quaternionForward = Quaternion.FromToRotation(directionVector, toSlider.DirectionVector);
                Quaternion quaternionBackward = Quaternion.FromToRotation(-directionVector, toSlider.DirectionVector);
                // Picks whichever of the two rotations, onto the target or onto its reverse, moves
                // the direction less. If the direction already points opposite to the target, the
                // forward rotation flips it 180 degrees, moving it by 2, while the backward one is
                // the identity, so the slider keeps facing backward.
                return (quaternionForward * directionVector - directionVector).magnitude < (quaternionBackward * directionVector - directionVector).magnitude ? quaternionForward : quaternionBackward;
            }

            #endregion

            public override string write()
            {
                // The four fixed fields in the order parseString reads them, with the length
                // divided by 25 back into text units.
                string additionalString = string.Format("{0} {1} {2} {3}", IsStartCapped ? 1 : 0, IsEndCapped ? 1 : 0, length / 25f, IsCylindrical ? 1 : 0);
                //Only position quick connectors write spring values.
                if (Spring != null)
                {
                    // Spring values are comma separated as one field.
                    additionalString += " " + Spring[0].ToString();
                    for (int i = 1; i < Spring.Length; i++)
                    {
                        additionalString += "," + Spring[i].ToString();
                    }
                }
                //Only barrel connector provides additional tag of type (bar or clip).
                if (Tag != null)
                {
                    additionalString += " " + Tag;
                }
                return write(additionalString);
            }

            public override byte[] writeBytes()
            {
                MemoryStream memoryStream = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(memoryStream);

                // Same order as parseBytes reads them: the two cap flags, the length and the
                // cylindrical flag.
                bw.Write(IsStartCapped);
                bw.Write(IsEndCapped);
                bw.Write(length);
                bw.Write(IsCylindrical);
       
                bw.Flush();

                return writeBytes(memoryStream.ToArray());
            }
        }
