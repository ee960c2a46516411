using System.IO;
using System.Text;

namespace Studio.Connectivity
{
    /// <summary>
    /// Writes a physics file in the forms the readers take: a line per connectivity or collider, or
    /// the binary records of a ".conn" file.
    /// </summary>
    public class ConnectivityFileWriter
    {
        public void WriteToString(PhysicsFile file, StringBuilder builder)
        {
            if (file is ConnectivityFile connFile && connFile.ConnectivityList != null)
                foreach (var conn in connFile.ConnectivityList)
                    builder.Append(conn.write()).Append("\r\n");
            else if (file is ColliderFile colliderFile && colliderFile.ColliderList != null)
                foreach (var collider in colliderFile.ColliderList)
                    if (collider is ColliderShape shape)
                        builder.Append(shape.writeString()).Append("\r\n");
        }

        public void WriteToBinary(PhysicsFile file, BinaryWriter writer)
        {
            if (file is ConnectivityFile connFile && connFile.ConnectivityList != null)
                foreach (var conn in connFile.ConnectivityList)
                    if (conn is global::Connectivity connectivity)
                        writer.Write(connectivity.writeBytes());
        }
    }
}
