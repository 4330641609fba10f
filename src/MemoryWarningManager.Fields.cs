using UnityEngine;

// A memory size in bits, a texture's size and format, and whether the warning was sent in this state.
public partial class MemoryWarningManager
{
	public partial struct MemorySize
	{
		public int m_TotalSize;
	}

	public partial struct TextureInfo
	{
		public Texture2D m_Texture;
		public int m_PerPixelSize;
		public MemorySize m_Size;
		public bool m_Compresssed;
	}

	private bool m_SendOncePerState;
}
