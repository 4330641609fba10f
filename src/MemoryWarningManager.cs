/*
 * Estimates texture memory from each texture's pixel count and its format's bits per pixel, checks
 * that textures above a configured size use a compressed format, and reports the largest loaded
 * textures. TextureInfo does the per-format sizing and sorts largest first, MemorySize turns the
 * bit count into display units, and BuildTexturesLog combines them into a text report. The
 * component persists across scenes. When the platform signals low memory, it logs that report and
 * sends it to analytics once, until the next battle transition clears the flag.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class MemoryWarningManager : MonoBehaviour {
	public partial struct MemorySize {

		/// <summary>
		/// Holds a size in bits, not bytes; each unit property divides down from it in decimal
		/// steps of 1000, truncating at every step.
		/// </summary>
		public MemorySize(int totalSize) { m_TotalSize = totalSize; }
		public int TotalSizeBytes { get { return m_TotalSize / 8; } }
		public int TotalSizeKilobytes { get { return TotalSizeBytes / 1000; } }
		public int TotalSizeMegabytes { get { return TotalSizeKilobytes / 1000; } }
		public int TotalSizeGigabytes { get { return TotalSizeMegabytes / 1000; } }

		/// <summary>
		/// Shows the largest nonzero unit plus the remainder in the next unit down. For a 1024x1024
		/// RGBA32 texture, 33,554,432 bits give 4,194,304 bytes, 4194 kb and 4 mb, so the result is
		/// "4mb 194kb". Sizes under one byte fall through to a bit count.
		/// </summary>
		public string ToString() {
			// format into largest MemorySize display units.
			if (TotalSizeGigabytes > 0) {
				return Core.Str.Build(TotalSizeGigabytes.ToString(), "gb ", (TotalSizeMegabytes - TotalSizeGigabytes*1000).ToString(), "mb");
			} else if (TotalSizeMegabytes > 0) {
				return Core.Str.Build(TotalSizeMegabytes.ToString(), "mb ", (TotalSizeKilobytes - TotalSizeMegabytes*1000).ToString(), "kb");
			} else if (TotalSizeKilobytes > 0) {
				return Core.Str.Build(TotalSizeKilobytes.ToString(), "kb ", (TotalSizeBytes - TotalSizeKilobytes*1000).ToString(), "bytes");
			} else if (TotalSizeBytes > 0) {
				return Core.Str.Build(TotalSizeBytes.ToString(), "bytes");
			} else {
				return Core.Str.Build(m_TotalSize.ToString(), "bits");
			}
		}
	}

	/// <summary>
	/// A missing image or sprite counts as passing, so callers can check optional UI without their
	/// own null guards; both overloads unwrap down to the texture check.
	/// </summary>
	public static bool MeetsSizeRestrictions(Image image) {
		if (image == null) {
			return true;
		} else {
			return MeetsSizeRestrictions(image.sprite);
		}
	}

	public static bool MeetsSizeRestrictions(Sprite sprite) {
		if (sprite == null) {
			return true;
		} else {
			return MeetsSizeRestrictions(sprite.texture);
		}
	}

	public static bool MeetsSizeRestrictions(Texture2D texture) {
		if (texture == null) {
			return true;
		}

		// no point in enforcing on a texture smaller than min enforceable size.
		if (!GSStaticData<GSProperties>.IDExists(MIN_ENFORCEABLE_TEXTURE_SIZE_PROPERTY_ID)) {
			// Without the configured property there is no threshold, so every texture passes.
			return true;
		}

		// The property is a side length and is squared to compare pixel counts. With 256, a
		// 256x256 texture (65,536 pixels) is exempt, while a 512x256 one (131,072) must be
		// compressed. A texture exactly at the threshold is exempt.
		if (texture.width * texture.height <= System.Math.Pow(GSProperties.ByIdAsInt(MIN_ENFORCEABLE_TEXTURE_SIZE_PROPERTY_ID), 2)) {
			return true;
		}
		TextureInfo textureInfo = new TextureInfo(texture);
		// Only formats that TextureInfo marks as compressed pass, the crunched ones included; raw
		// and unrecognized formats fail.
		return textureInfo.m_Compresssed;
	}

	/// <summary>
	/// Writes the full report, including the mipmap section, to the debug log.
	/// </summary>
	public static void LogTextureMemory() {
		Debug.Log(Core.Str.Build("MemoryWarningManager.LogTextureMemory: ", BuildTexturesLog(true)));
		string logPrefix = "MemoryWarningManager.LogTextureMemory";
		string texturesLog = BuildTexturesLog(true);
		Debug.Log(Core.Str.Build(logPrefix, texturesLog));
	}

	// debug logs the names of textures with mipmaps making performance warning log.
	static private string BuildTexturesLog(bool includeMipmapsWarning) {
		// Gathers every Texture2D object currently loaded, not only those the open scene uses.
		Texture2D[] textures = Resources.FindObjectsOfTypeAll<Texture2D>();

		// The capacity is only a starting size: the sorted list holds every texture, and the cap
		// applies only when printing.
		List<TextureInfo> sortedTextures = new List<TextureInfo>(LOG_TEXTURE_COUNT);
		List<TextureInfo> mipmapTextures = new List<TextureInfo>(LOG_TEXTURE_COUNT);

		for (int i = 0; i < textures.Length; ++i) {
			sortedTextures.Add(new TextureInfo(textures[i]));
			if (includeMipmapsWarning && textures[i].mipmapCount > 1) {
				mipmapTextures.Add(new TextureInfo(textures[i]));
			}
		}
		// Sorting goes through TextureInfo.CompareTo, which orders largest first, so the leading
		// entries are the biggest textures.
		sortedTextures.Sort();
		mipmapTextures.Sort();

		// Lines are accumulated through Core.Str.AddLine and collected into one string by
		// Core.Str.Finish below; only the first LOG_TEXTURE_COUNT textures are listed.
		Core.Str.AddLine("Largest loaded textures:");
		for (int i = 0; i < Mathf.Min(sortedTextures.Count, LOG_TEXTURE_COUNT); ++i) {
			Core.Str.AddLine("   ", (i+1).ToString(), ". ", sortedTextures[i].ToString());
		}

		// The heading is added even when includeMipmapsWarning is false, and in that case no
		// textures follow it.
		Core.Str.AddLine("WARNING these textures have mipmaps turned on:");
		for (int i = 0; i < mipmapTextures.Count; ++i) {
			Core.Str.AddLine("   ", mipmapTextures[i].ToString());
		}

		return Core.Str.Finish();
	}

	public partial struct TextureInfo : System.IComparable {
		/// <summary>
		/// A null texture yields a zero-size, uncompressed entry whose ToString returns null.
		/// </summary>
		public TextureInfo(Texture2D texture) {
			if (texture == null) {
				m_Texture = null;
				m_PerPixelSize = 0;
				m_Size = new MemorySize(0);
				m_Compresssed = false;
				return;
			}

			m_Texture = texture;
			// Defaults to 32 bits per pixel and uncompressed, and these defaults stay in force for
			// formats the switch does not list.
			m_PerPixelSize = 32;
			m_Compresssed = false;

			switch (texture.format) {
			// Crunched variants get the same bits per pixel as the matching non-crunched block
			// formats below and count as compressed.
			case TextureFormat.DXT1Crunched:
			case TextureFormat.ETC_RGB4Crunched:
				m_PerPixelSize = 4;
				m_Compresssed = true;
				break;
			case TextureFormat.ETC2_RGBA8Crunched:
				m_PerPixelSize = 8;
				m_Compresssed = true;
				break;
			case TextureFormat.DXT5Crunched:
				m_PerPixelSize = 8;
				m_Compresssed = true;
				break;
			case TextureFormat.PVRTC_RGB2:
			case TextureFormat.PVRTC_RGBA2:
				m_PerPixelSize = 2;
				m_Compresssed = true;
				break;
			case TextureFormat.DXT1:
			case TextureFormat.BC4:
			case TextureFormat.PVRTC_RGB4:
			case TextureFormat.PVRTC_RGBA4:
			case TextureFormat.ETC_RGB4:
			case TextureFormat.ETC2_RGB:
				m_PerPixelSize = 4;
				m_Compresssed = true;
				break;
			case TextureFormat.DXT5:
			case TextureFormat.BC6H:
			case TextureFormat.BC7:
			case TextureFormat.BC5:
			case TextureFormat.ETC2_RGBA8:
				m_PerPixelSize = 8;
				m_Compresssed = true;
				break;
			// Alpha8 and the 16, 24 and 32 bit formats below are raw pixel layouts, so
			// m_Compresssed stays false for them.
			case TextureFormat.Alpha8:
				m_PerPixelSize = 8;
				break;
			case TextureFormat.ARGB4444:
			case TextureFormat.RGB565:
			case TextureFormat.R16:
			case TextureFormat.RGBA4444:
				m_PerPixelSize = 16;
				break;
			case TextureFormat.RGB24:
				m_PerPixelSize = 24;
				break;
			case TextureFormat.RGBA32:
			case TextureFormat.ARGB32:
			case TextureFormat.BGRA32:
				m_PerPixelSize = 32;
				break;
			default:
				Debug.LogWarning(Core.Str.Build("MemoryWarningManager.GetTextureSize: The texture ", m_Texture.name,
					" has the unrecognized format ", m_Texture.format.ToString(), "."));
				break;
			}
			// Mipmap levels are not counted, so this is the base level's size in bits.
			m_Size = new MemorySize(m_Texture.width * m_Texture.height * m_PerPixelSize);
		}

		/// <summary>
		/// Subtracts this size from the other's, so larger textures sort first. With sizes 100 and
		/// 300, comparing the 100 to the 300 gives 200, which places the 100 after it. The cast
		/// throws if obj is not a TextureInfo.
		/// </summary>
		public int CompareTo(object obj) {
			TextureInfo textureInfo = (TextureInfo)obj;
			return textureInfo.m_Size.m_TotalSize - m_Size.m_TotalSize;
		}

		public override string ToString() {
			if (m_Texture == null) {
				return null;
			}
			return Core.Str.Build("name \"", m_Texture.name, "\", width ", m_Texture.width.ToString(), ", height ", m_Texture.height.ToString(),
				", approximate size ", m_Size.ToString(), ", format ", m_Texture.format.ToString());
		}

	}
	/// <summary>
	/// Caps how many of the largest textures the report lists.
	/// </summary>
	static private int LOG_TEXTURE_COUNT = 50;
	/// <summary>
	/// GSProperties id for the side length at or below which textures skip the compression check.
	/// </summary>
	static private string MIN_ENFORCEABLE_TEXTURE_SIZE_PROPERTY_ID = "exclusive min enforceable texture size";

	/// <summary>
	/// Runs on battle transitions; clearing the flag lets the next low-memory event report again.
	/// </summary>
	void StateChange() { m_SendOncePerState = false; }
	/// <summary>
	/// Keeps this component alive across scene loads, so its event subscriptions persist.
	/// </summary>
	void Awake() { DontDestroyOnLoad(gameObject); }
	/// <summary>
	/// Subscriptions are paired with OnDisable, so a disabled or destroyed instance receives no
	/// events.
	/// </summary>
	void OnEnable() {
		PreBattleClearManager.OnBattleTransitionStart += StateChange;
		Application.lowMemory += OnLowMemory;
	}
	void OnDisable() {
		PreBattleClearManager.OnBattleTransitionStart -= StateChange;
		Application.lowMemory -= OnLowMemory;
	}
	/// <summary>
	/// Reports only the first low-memory event per state. The flag is set before the report is
	/// built, so later events in the same state return at once. The report leaves out the mipmap
	/// list and goes both to the error log and to analytics.
	/// </summary>
	void OnLowMemory() {
		if (m_SendOncePerState) { return; }
		m_SendOncePerState = true;

		string message = "MemoryWarningManager.OnLowMemory: LOW MEMORY WARNING!";
		string debugLogSuffix = BuildTexturesLog(false);
		Debug.LogError(Core.Str.Build(message, debugLogSuffix));
		Singleton<AnalyticsManager>.Instance.DoError(message, debugLogSuffix);
	}
}
