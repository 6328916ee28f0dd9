/*
 * Exercises the atrophy save-file API from the keyboard: Awake starts Kernel and then Social, and
 * OnDestroy ends them in reverse order. While enabled, it listens to SaveFile's load and save
 * events and logs the results. Each frame, Update looks up the save named "test" on the first
 * user. On S, L or D/Delete/Backspace it saves, loads or deletes that save. Saved data is the
 * 256-byte pattern 0 to 255, which OnLoad checks.
 */
using UnityEngine;
using atrophy;

public class TestSaveFile : MonoBehaviour {

  void Awake()
  {
    var kernelConfig = new KernelConfig();
    kernelConfig.projectName = "laserlife";
    kernelConfig.saveDir = "Example Studio/Laserlife";
    Kernel.Begin(kernelConfig);

    var socialConfig = new SocialConfig();
    atrophy.Social.Begin(socialConfig);
  }

  void OnDestroy()
  {
    atrophy.Social.End();
    Kernel.End();
  }

  void OnEnable ()
  {
    // Handlers are added here and removed in OnDisable, so a disabled or destroyed component no
    // longer gets callbacks from these static events.
    SaveFile.OnLoad += OnLoad;
    SaveFile.OnLoadFailure += OnLoadFailed;
    SaveFile.OnSave += OnSave;
    SaveFile.OnSaveFailure += OnSaveFailed;
  }

  void OnDisable ()
  {
    SaveFile.OnLoad -= OnLoad;
    SaveFile.OnLoadFailure -= OnLoadFailed;
    SaveFile.OnSave -= OnSave;
    SaveFile.OnSaveFailure -= OnSaveFailed;
  }

  void OnLoad (SaveFile file) {
    Debug.Log("load successful: name " + file.name + ", title " + file.title + ", desc " + file.description);
    var data = file.data;
    if (data == null)
    {
      Debug.LogError("no data");
    }
    else if (data.Length != 256)
    {
      Debug.LogError("bad length");
    }
    else
    {
      // Stops at the first byte that differs from its index and reports only that one.
      for (int i = 0, e = data.Length; i < e; ++i)
      {
        if (data[i] != (byte)i)
        {
          Debug.LogError("bad data @" + i + ": " + data[i]);
          break;
        }
      }
    }
  }

  void OnLoadFailed (SaveFile file, SaveFile.Error error) {
    Debug.LogError("load failed: " + error);
  }

  void OnSave (SaveFile file) {
    Debug.Log("save successful: " + file.name);
  }

  void OnSaveFailed (SaveFile file, SaveFile.Error error) {
    Debug.LogError("save failed: " + error);
  }

  void OnGUI ()
  {
    var user = User.list[0];
    if (user == null)
    {
      GUI.Label(new Rect(10, 10, 100, 40), "No user");
    }
  }

  void Update ()
  {
    var user = User.list[0];
    if (user == null)
      return;
    var name = "test";
    var title = "Hi I am a test";
    var description = "There once was a test.  He was killed by stress.";
    var file = user.GetSaveFileWithName(name);
    // GetKeyDown is true only in the frame the key goes down. The else-if chain lets one action
    // run per frame, and S is checked first.
    if (Input.GetKeyDown(KeyCode.S))
    {
      if (file == null)
        file = user.CreateSaveFileWithName(name);
      if (file != null)
      {
        file.title = title;
        file.description = description;
        // Data is filled only when the file has none, so a loaded or earlier set payload is saved
        // unchanged.
        if (file.data == null)
        {
          var data = new byte[256];
          for (int i = 0; i < 256; i++)
            data[i] = (byte)i;
          file.data = data;
        }
        if (!file.SaveAsync())
          Debug.LogError("failed to start save");
      }
      else
      {
        Debug.LogError("no file");
      }
    }
    else if (Input.GetKeyDown(KeyCode.L))
    {
      if (file == null)
      {
        Debug.LogWarning("no file");
      }
      else if (!file.LoadAsync())
      {
        Debug.LogError("failed to start load");
      }
    }
    else if (Input.GetKeyDown(KeyCode.D)
      || Input.GetKeyDown(KeyCode.Delete)
      || Input.GetKeyDown(KeyCode.Backspace))
    {
      if (file == null)
      {
        Debug.LogWarning("no file");
      }
      else if (!user.DeleteSaveFile(file))
      {
        Debug.LogError("failed to delete");
      }
    }
  }

}
