/*
 * Serializable holders for sound effects. SFXObject clones a template AudioSource at Awake and
 * hands it to a ModalRoundRobin that does the playing. The level and memory tables keep per-level
 * bundle and file entries plus a default SFXObject. The entry classes pair each table with an SFX
 * key. The copy methods assign field by field and leave the runtime fields sfx, loaded and src
 * untouched.
 */
using System;
using UnityEngine;

public class SFXBundle : MonoBehaviour {
  public SFXObject sfx = new SFXObject();
}

[System.Serializable]
public class MemorySFX
{
  [SerializeField]
  public FileBundleEntry memory1 = new FileBundleEntry();
  [SerializeField]
  public FileBundleEntry memory2 = new FileBundleEntry();
  [SerializeField]
  public FileBundleEntry memory3 = new FileBundleEntry();
  [SerializeField]
  public FileBundleEntry memory4 = new FileBundleEntry();
  /// <summary>
  /// Writes into this object's existing entries, which the field initializers create, and reads r's
  /// entries, which must not be null.
  /// </summary>
  public void copy(MemorySFX r)
  {
    memory1.bundle = r.memory1.bundle;
    memory1.file = r.memory1.file;
    memory2.bundle = r.memory2.bundle;
    memory2.file = r.memory2.file;
    memory3.bundle = r.memory3.bundle;
    memory3.file = r.memory3.file;
    memory4.bundle = r.memory4.bundle;
    memory4.file = r.memory4.file;
  }
}

[System.Serializable]
public class SFXObject
{
  // inspector props
  [SerializeField]
  public AudioSource templateSrc;
  [SerializeField]
  public ModalRoundRobin sfx = new ModalRoundRobin();

  // local interface
  private AudioSource InstantiateAudioSource(AudioSource template)
  {
    // A missing template yields no source, and Awake then passes null on to the round robin.
    if (template == null) { return null; }
    GameObject go = (GameObject)GameObject.Instantiate(template.gameObject);
    // The clone survives scene loads until it is destroyed.
    GameObject.DontDestroyOnLoad(go);
    return go.GetComponent<AudioSource>();
  }

  // local variables
  private AudioSource src;

  // P&I - used by SFXManager to interface with these objects
  public bool isPlaying
  {
    get { return sfx.isPlaying; }
  }
  public AudioSource source
  {
    get { return src; }
  }

  // Portable SFX methods
  public void Awake()
  {
    // The round robin gets its source before its own Awake runs.
    src = InstantiateAudioSource(templateSrc);
    sfx.src = src;
    sfx.Awake();
  }
  public void Start()
  {
    sfx.Start();
  }
  public void Stop()
  {
    sfx.Stop(0f);
  }
  public void Update()
  {
    sfx.Update();
  }
  /// <summary>
  /// Only the template reference and round-robin settings are taken, not the cloned source, so the
  /// copy needs its own Awake to get one.
  /// </summary>
  public void copy(SFXObject r)
  {
    sfx.copy(r.sfx);
    templateSrc = r.templateSrc;
  }
}

[System.Serializable]
public class SFXLevelTable
{
  [SerializeField]
  public FileBundleEntry level1;
  [SerializeField]
  public FileBundleEntry level2;
  [SerializeField]
  public FileBundleEntry level3;
  [NonSerialized]
  public SFXObject sfx;
  [NonSerialized]
  public GameObject loaded;
  [SerializeField]
  public SFXObject defSFX = new SFXObject();
  public void copy(SFXLevelTable r)
  {
    // r.defSFX and r's three level entries must not be null.
    defSFX.copy(r.defSFX);
    // Each level gets a new entry, so later edits to r's entries do not reach this table.
    level1 = new FileBundleEntry();
    level1.bundle = r.level1.bundle;
    level1.file = r.level1.file;
    level2 = new FileBundleEntry();
    level2.bundle = r.level2.bundle;
    level2.file = r.level2.file;
    level3 = new FileBundleEntry();
    level3.bundle = r.level3.bundle;
    level3.file = r.level3.file;
  }
}

[System.Serializable]
public class SFXMemoryTable
{
  [SerializeField]
  public MemorySFX level1;
  [SerializeField]
  public MemorySFX level2;
  [SerializeField]
  public MemorySFX level3;
  [NonSerialized]
  public SFXObject sfx;
  [NonSerialized]
  public GameObject loaded;
  [SerializeField]
  public SFXObject defSFX = new SFXObject();
  public void copy(SFXMemoryTable r)
  {
    defSFX.copy(r.defSFX);
    // Fresh MemorySFX objects are built, so r's level tables are read but not shared.
    level1 = new MemorySFX();
    level1.copy(r.level1);
    level2 = new MemorySFX();
    level2.copy(r.level2);
    level3 = new MemorySFX();
    level3.copy(r.level3);
  }
}

[System.Serializable]
public class SFXObjectEntry
{
  public SFX type;
  public SFXObject sfx;
}

[System.Serializable]
public class SFXLevelEntry
{
  public SFX type;
  public SFXLevelTable sfx;
}

[System.Serializable]
public class SFXMemoryEntry
{
  public SFX type;
  public SFXMemoryTable sfx;
}
