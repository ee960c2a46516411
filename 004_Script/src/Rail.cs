/*
 * Models a rail connector that adds one length value to the shared Connectivity data and decides
 * whether, and where, its part can attach to another connector. The constructors copy an existing
 * rail or read text tokens or binary fields after the base data, and write and writeBytes emit the
 * length where it is read. Placement turns the part so the rail direction lies on the target
 * direction and moves it so the rail point sits on the target. It then rechecks the result with
 * the strict transform test and re-expresses it relative to the parent transform.
 */
using System.IO;
using System.Globalization;
using Studio.Common;
using UnityEngine;

public class Rail : Connectivity
    {
        /// <summary>
        /// Parsed from the first token after the base fields, or from the float that follows the
        /// base binary data.
        /// </summary>
        private float length;

        public Rail() { }
        public Rail(string line)
        {
            //Parse string to construct this connectivity object.

            ConnType = PhysicalT.Rail;
            parseString(line);
        }
        public Rail(Rail original) : base(original)
        {
            length = original.length;
        }
        public Rail(BinaryReader br) : base()
        {
            ConnType = PhysicalT.Rail;
            parseBytes(br);
        }

        protected override float DefaultAngleThresholdInDegree => 89.99994f;

        private void parseBytes(BinaryReader br)
        {
            base.parseBytes(br);
            length = br.ReadSingle();
        }

        private int parseString(string line)
        {
            int readLineIndex = base.parseString(line);
            string[] lineSplit = line.Split(' ');
            // The length is the first token after the index returned by base.parseString; the
            // method returns 0 regardless.
            length = float.Parse(lineSplit[readLineIndex + 1], CultureInfo.InvariantCulture);
            return 0;
        }

        public override bool isConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
        {
            if (!isConnectable(toConn))
            {
                return false;
            }
            double angleTh = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);
            float dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
            // Passes when the directions are within the threshold of parallel or of opposite,
            // meaning the absolute dot reaches cos(threshold); with 30 degrees the bound is about
            // 0.866, so dots of 0.9 and -0.9 pass and 0.5 fails.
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
            // Only almost exactly perpendicular directions are rejected here, whichever way the
            // two directions point.
            if (dot < 0.000001f && dot > -0.000001f)
            {
                return false;
            }
            return true;
        }

        public override bool isConnectableWithTransform(IConnectivity toConn)
        {
            if (!isConnectable(toConn))
            {
                return false;
            }
            
            float dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
            if (dot < 0.9999f && dot > -0.9999f)
            {
                return false;
            }
            // The signed distance from this rail point to toConn along the rail direction may not
            // exceed one fine grid XZ unit; only this upper limit is tested.
            if (Vector3.Dot(toConn.Position - Position, DirectionVector) > Extenstions.UnitValueXZ(GridType.Fine))
            {
                return false;
            }
            return true;
        }

        public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
        {
            if (!isConnectable(toConn))
            {
                return false;
            }
            float dot = Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector);
            if (dot < 0.9999f && dot > -0.9999f)
            {
                return false;
            }
            if (Vector3.Dot(toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition), 
                            testTransformOfPart.MultiplyVector(LocalDirectionVector)) > 
                Extenstions.UnitValueXZ(GridType.Fine))
            {
                return false;
            }
            return true;
        }

        public override ConnectivityTestResult getTransformMatrixForConnection(Camera camera, 
                                              float screenDepthOfToConn, 
                                              Matrix4x4 parentPartTransform, 
                                              IConnectivity toConn)
        {
            ConnectivityTestResult result = new ConnectivityTestResult();
            result.ConnFrom = this;
            result.ConnTo = toConn;
            result.IsSuccess = true;

            Quaternion quaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentPartTransform);
            Quaternion newRotation = getRotationForConnection(quaternion, toConn) * quaternion;

            // This translation makes the rail's local point, rotated by the new rotation, land
            // exactly on toConn.Position.
            Vector3 newPosition = toConn.Position - newRotation * LocalPosition;
            result.NewTransform = Matrix4x4.TRS(newPosition, newRotation, Vector3.one);

            if (!isConnectableWithTransform(result.NewTransform, toConn))
            {
                result.IsSuccess = false;
            }
            else
            {
                //SubModel will combine all the transform of it's parent as new matrix, calculate it back.
                result.NewTransform = result.NewTransform * parentPartTransform.inverse;
            }

            return result;
        }

        public override Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity conn)
        {
            // Maps the rail direction onto the target direction itself, never onto its reverse, so
            // a rail facing the opposite way is turned through 180 degrees.
            return Quaternion.FromToRotation(initialPartQuaternion*LocalDirectionVector, conn.DirectionVector);
        }

        public override string write()
        {
            string additionalString = string.Format(CultureInfo.InvariantCulture, "{0}", length);

            return write(additionalString);
        }

        public override byte[] writeBytes()
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(memoryStream);

            // parseBytes reads the base data and then this single float, so the payload passed on
            // holds only the length.
            bw.Write(length);
            bw.Flush();

            return writeBytes(memoryStream.ToArray());
        }
    }
