using UnityEngine;
using System.Collections;
using System.IO;
using System;

/// <summary>
/// Singleton overlay manager: downloads image maps (falling back to a local cache file), fades them
/// in and out, and routes clicks on their link areas to URLs or registered script commands.
/// </summary>
public class ImageMapManager : MonoBehaviour
{
	#region Constants
	private const string C_CACHE_FILENAME = "imm_cache.dat";
	private const string C_CACHE_PREF = "IMM_CACHE_HASH";
	private const string C_DEFAULT_SERVER_ADDR = "http://content.example/qsimdserver/RequestHandler.aspx";

	/// <summary>
	/// Every content stream, downloaded or cached, must begin with this 64-bit value or it is
	/// rejected without replacing the current maps.
	/// </summary>
	private const ulong C_VALIDATOR = 3571256498578981ul;
	#endregion

	#region Events
	public delegate void ImageMapEventDelegate();

	public event ImageMapEventDelegate OnImageMapsDownloaded;
	#endregion

	private static ImageMapManager instance;

	#region Inspector Variables
	public string DataServerURL = C_DEFAULT_SERVER_ADDR;
	public string DataFileName;
	public ImageMapData[] imageMaps = new ImageMapData[0];
	#endregion



	#region Private Variables

	private int activeMaps = 0;
	private bool didDownloadImageMaps = false;

	private Hashtable scriptCommands = new Hashtable();
	#endregion

	public void RegisterScriptEvent(string name, ImageMapEventDelegate scriptEvent)
	{
		// Hashtable.Add throws if the name is already registered, so each command name can be
		// registered only once.
		scriptCommands.Add(name, scriptEvent);
	}

	public static ImageMapManager Instance
	{
		get { return instance; }
	}

	public bool DidDownloadImageMaps
	{
		get { return didDownloadImageMaps; }
	}

	#region Unity Functions
	void Awake()
	{
		// The last instance to wake replaces any earlier one; nothing stops two managers from
		// coexisting.
		instance = this;
		useGUILayout = false;
	}

	void Start()
	{
		StartCoroutine(StartupRoutine());
	}

	public IEnumerator StartupRoutine()
	{
		// Waits two frames before the request, giving other components time to register events and
		// commands.
		yield return null;
		yield return null;


		//check to see if we've got internet before doing anything
		if(Application.internetReachability != NetworkReachability.NotReachable)
		{
			//attempt to load the image map data from the server
			WWWForm formData = new WWWForm();
			formData.AddField("action", "GetFile");
			formData.AddField("qsimd", DataFileName);
			// Sends the hash of the cached copy so the server can answer with a bare "use cache"
			// flag; an empty hash on first run never matches a stored one.
			formData.AddField("hash",  PlayerPrefs.GetString(C_CACHE_PREF, string.Empty));


			WWW imageMapRequest = new WWW(DataServerURL, formData);

			yield return imageMapRequest;

			//if we received data, try to deserialize it into our array
			if(imageMapRequest.error == null && imageMapRequest.bytes.Length > 8)
			{
				using(MemoryStream ms = new MemoryStream(imageMapRequest.bytes))
				{
					using(BinaryReader r = new BinaryReader(ms))
					{
						//first, check to see if we should use cached maps or not
						if(r.ReadBoolean())
						{
							//we need to download new maps
							string fileHash = r.ReadString();
							
							//save this data, since we want it to be our cache file
							int fileStart = (int)ms.Position;
							int fileLength = (int)ms.Length - fileStart;
							
							// Parsing happens before the cache is written; the new hash and the
							// bytes are kept only when the maps validate.
							LoadImageMapsFromReader(r);
							if(didDownloadImageMaps)
							{
								//set the new hash on the filesystem
								PlayerPrefs.SetString(C_CACHE_PREF, fileHash);
								ms.Position = fileStart;
								
								string cacheFilePath = System.IO.Path.Combine(GetSaveDirectory(), C_CACHE_FILENAME);
								using(FileStream fs = new FileStream(cacheFilePath, FileMode.Create, FileAccess.Write))
								{
									fs.Write(r.ReadBytes(fileLength), 0, fileLength);
								}
							}
						}
						else
						{
							//load data from the cache file
							LoadCachedMaps();
						}
					}
				}
			}
			else
			{
				if(imageMapRequest.error == null)
					Debug.LogError("ImageMapManager:: No Data Returned");
				else
					Debug.LogError("ImageMapManager:: " + imageMapRequest.error);

				// Any flag set before this point is cleared; LoadCachedMaps sets it again only if
				// the cache validates.
				didDownloadImageMaps = false;
				LoadCachedMaps();
			}

			imageMapRequest.Dispose();
			imageMapRequest = null;
			// Drops the response buffer straight away, since a download can be large.
			System.GC.Collect();
		}
		else//we are unable to connect do to there being no internet available
		{
			Debug.Log("ImageMapManager:: Could not reach the internet!");
			didDownloadImageMaps = false;

			//try to find the local data
			LoadCachedMaps();
		}
	}

	private string GetSaveDirectory()
	{
		string dirPath = null;
		if(Application.isEditor)
		{
			//put it in the editor's documents folder
			dirPath = Path.Combine(Application.dataPath.Substring(0, Application.dataPath.Length - 6), "Documents");
		}
		else //put it in their persistant data path
		{
			dirPath = Application.persistentDataPath;
		}

		if(!Directory.Exists(dirPath))
			Directory.CreateDirectory(dirPath);

		return dirPath;
	}

	private void LoadCachedMaps()
	{
		//try to find the cache file
		string filePath = Path.Combine(GetSaveDirectory(), C_CACHE_FILENAME);
		if(File.Exists(filePath))
		{
			Debug.Log("Loaded from cache!");
			using(FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				using(BinaryReader reader = new BinaryReader(fs))
				{
					LoadImageMapsFromReader(reader);
				}
			}
		}
		else
		{
			didDownloadImageMaps = false;
		}
	}

	private void LoadImageMapsFromReader(BinaryReader r)
	{
		// Layout: validator (ulong), count (int32), then count encoded maps.
		if(r.ReadUInt64() == C_VALIDATOR)
		{
			int mapCount = r.ReadInt32();
			long remainingBytes = r.BaseStream.Length - r.BaseStream.Position;
			// Each map takes at least one byte, so a count larger than the remaining bytes cannot
			// be genuine and would otherwise allocate a huge array.
			if(mapCount < 0 || mapCount > remainingBytes)
			{
				Debug.LogError("ImageMapManager:: Invalid image map count in content file");
				didDownloadImageMaps = false;
				return;
			}

			// Decoded into a new array first, so a stream that ends early leaves the current maps.
			ImageMapData[] maps = new ImageMapData[mapCount];
			for(int i = 0; i < maps.Length; i++)
				maps[i] = ImageMapData.Decode(r);
			imageMaps = maps;

			didDownloadImageMaps = true;

			if(OnImageMapsDownloaded != null)
				OnImageMapsDownloaded();
		}
		else
		{
			Debug.LogError("ImageMapManager:: Invalid content file returned from reader");
			didDownloadImageMaps = false;
		}
	}

	public void Show(string imageMapName)
	{
		//find the image map
		ImageMapData imd = null;
		for(int i = 0; i < imageMaps.Length; i++)
		{
			if(imageMaps[i].Name == imageMapName)
			{
				imd = imageMaps[i];
				break;
			}
		}

		if(imd != null && imd.State == ImageMapData.ImageMapState.Hidden)
		{
			StartCoroutine(ShowMapRoutine(imd));
		}
	}

	private IEnumerator ShowMapRoutine(ImageMapData md)
	{
		// Counter of maps being shown or visible; OnGUI and HandleClick skip all work while it is
		// zero. HideMapRoutine is the only place that decrements it.
		activeMaps++;
		md.State = ImageMapData.ImageMapState.Showing;
		md.CurrentColor = ColorHelper.TransparentWhite;

		float lerp = 0;
		// Stops early if a Hide switches the state mid-fade. Alpha rises 2 per second, so a full
		// fade-in lasts about 0.5 s.
		while(lerp < 1f && md.State == ImageMapData.ImageMapState.Showing)
		{
			lerp = Mathf.Min(1f, lerp + Time.deltaTime * 2f);
			md.CurrentColor.a = lerp;
			yield return null;
		}

		// Only promotes to Visible if no Hide took over during the fade.
		if(md.State == ImageMapData.ImageMapState.Showing)
			md.State = ImageMapData.ImageMapState.Visible;
	}

	public void Hide(string imageMapName)
	{
		//find the image map
		ImageMapData imd = null;
		for(int i = 0; i < imageMaps.Length; i++)
		{
			if(imageMaps[i].Name == imageMapName)
			{
				imd = imageMaps[i];
				break;
			}
		}

		if(imd != null)
		{
			if(imd.State == ImageMapData.ImageMapState.Showing || imd.State == ImageMapData.ImageMapState.Visible)
			{
				StartCoroutine(HideMapRoutine(imd));
			}
		}
	}

	private IEnumerator HideMapRoutine(ImageMapData md)
	{
		md.State = ImageMapData.ImageMapState.Hiding;

		float lerp = 1f;
		while(lerp > 0 && md.State == ImageMapData.ImageMapState.Hiding)
		{
			// Fades out twice as fast as it fades in, in about 0.25 s, always starting from full
			// alpha.
			lerp = Mathf.Max(0f, lerp - Time.deltaTime * 4f);
			md.CurrentColor.a = lerp;
			yield return null;
		}

		if(md.State == ImageMapData.ImageMapState.Hiding)
			md.State = ImageMapData.ImageMapState.Hidden;

		activeMaps--;
	}

	void OnGUI()
	{
		if(activeMaps == 0)
			return;

		for(int i = 0; i < imageMaps.Length; i++)
		{
			if(imageMaps[i].State != ImageMapData.ImageMapState.Hidden)
			{
				GUI.color = imageMaps[i].CurrentColor;
				GUI.DrawTexture(imageMaps[i].ImageArea, imageMaps[i].MapTexture);
			}
		}
	}

	public bool HandleClick(Vector2 click)
	{
		//can we even process this?
		if(activeMaps == 0)
			return false;

		//iterate through all of them and see if we clicked on an area that is theirs
		bool handled = false;
		// Every visible map is checked, so overlapping link areas on different maps can all fire
		// from one click.
		for(int i = 0; i < imageMaps.Length; i++)
		{
			if(imageMaps[i].State == ImageMapData.ImageMapState.Visible)
			{
				ImageMapData md = imageMaps[i];

				//if this one is set to block input, then don't allow it to go through
				if(md.BlockInput)
					handled = true;

				//see if this one was clicked
				for(int j = 0; j < md.Links.Length; j++)
				{
					if(md.Links[j].LinkArea.Contains(click))
					{
						//handle it
						switch(md.Links[j].Type)
						{
							case ImageMapData.ImageLinkType.URL:
								Application.OpenURL(md.Links[j].Instructions);
								break;
							case ImageMapData.ImageLinkType.FCommand:
								HandleFCommand(md, md.Links[j].Instructions);
								break;
						}

						
						handled = true;
						// Only the first matching link on each map runs.
						break;
					}
				}
			}
		}

		return handled;
	}

	private void HandleFCommand(ImageMapData md, string instructions)
	{
		// Commands are upper-cased as a whole, so the map names and command names in OPEN and CMD
		// are compared in upper case and must be registered that way.
		string[] args = instructions.ToUpper().Split(new char[] { ' ' });
		if(args[0] == "CLOSE")
			Hide(md.Name);
		else if(args[0] == "OPEN")
		{
			// OPEN and CMD need a second word; without one, args[1] is out of range.
			Show(args[1]);
		}
		else if(args[0] == "CMD")
		{
			if(scriptCommands.ContainsKey(args[1]))
			{
				((ImageMapEventDelegate)scriptCommands[args[1]])();
			}
		}
	}
	#endregion
}
