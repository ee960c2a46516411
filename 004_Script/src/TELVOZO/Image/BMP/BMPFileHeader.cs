namespace TELVOZO.Image.BMP
{
	/// <summary>
	/// 14 bytes
	/// https://en.wikipedia.org/wiki/BMP_file_format#Bitmap_file_header
	/// https://msdn.microsoft.com/en-us/library/dd183374(v=vs.85).aspx
	/// </summary>
	public struct BMPFileHeader
	{
		/// <summary>
		/// 2 bytes The characters "BM" in hexadecimal order, or the other possible values 
		/// </summary>
		public ushort magic;
		/// <summary>
		/// 4 bytes The size of the BMP file in bytes
		/// </summary>
		public uint filesize;
		/// <summary>
		/// 2 bytes Used to store some bitmap identification data or the size of the header
		/// </summary>
		public uint reserved;
		/// <summary>
		/// 4 bytes The starting address of the byte where the bitmap data can be found.
		/// </summary>
		public uint offset;
	}
}
