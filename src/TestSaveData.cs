/*
 * Draws a debug view of the current save file and buttons that save, reload or delete it. OnGUI
 * draws the view each GUI pass, then the buttons. Arrow buttons in ShowGame pick one of three
 * difficulties. Each level of that difficulty's data gets a row: the level's stats, followed by
 * one column per memory.
 */
using UnityEngine;

public class TestSaveData : MonoBehaviour
{
    private Game.Difficulty difficulty = Game.Difficulty.Normal;

    private void ShowMemory(MemorySaveData data)
    {
        GUILayout.Label("Completed? " + data.completed);
        GUILayout.Label("Perfected? " + data.perfected);
        GUILayout.Label("Max gates: " + data.maxGatesHit);
        GUILayout.Label("Max score: " + data.maxScore);
        GUILayout.Label("# attempts: " + data.numAttempts);
    }

    private void ShowLevel(LevelSaveData data)
    {
        GUILayout.Label("Completed? " + data.completed);
        GUILayout.Label("Perfect mols? " + data.perfectedMolecules);
        GUILayout.Label("Perfect all? " + data.perfectedEverything);
        GUILayout.Label("Max molecules: " + data.maxMoleculesCollected);
        GUILayout.Label("Max score: " + data.maxScore);
        GUILayout.Label("Max chain: " + data.maxChain);
        GUILayout.Label("Max perfect chain: " + data.maxPerfectChain);
        GUILayout.Label("# attempts: " + data.numAttempts);
    }

    private void ShowGame()
    {
        float startx = 150;
        GUILayout.BeginArea(new Rect(startx, 10, 1000, 40));
        GUILayout.BeginHorizontal();
        bool prevPressed = GUILayout.Button("<");
        GUILayout.Label("File " + SaveData.Current.name + " | Difficulty " + difficulty + ":");
        bool nextPressed = GUILayout.Button(">");
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
        if (prevPressed)
        {
            // Adding 2 modulo 3 steps back one value with wrap-around, so from 0 the previous
            // difficulty is 2, and the next line turns 2 into 0. Both lines assume the difficulty
            // is one of the values 0 to 2.
            difficulty = (Game.Difficulty)(((int)difficulty + 2) % 3);
        }
        else if (nextPressed)
        {
            difficulty = (Game.Difficulty)(((int)difficulty + 1) % 3);
        }

        GameSaveData data = SaveData.Current.GetGameData(difficulty);
        // Each level row is 180 pixels tall plus a 20-pixel gap, so level i starts at y = 50 + 200
        // × i.
        float starty = 50;
        for (int i = 0; i < data.levels.Length; ++i)
        {
            LevelSaveData levelData = data.levels[i];
            float x = startx;
            float height = 180;
            GUILayout.BeginArea(new Rect(x, starty, 200, height));
            GUILayout.Label("Level " + i + ":");
            ShowLevel(levelData);
            GUILayout.EndArea();
            // Memory columns sit to the right of the level box, each 200 pixels wide, so memory j
            // of a level starts at x = 150 + 200 × (j + 1).
            x += 200;
            for (int j = 0; j < levelData.memories.Length; ++j)
            {
                GUILayout.BeginArea(new Rect(x, starty, 200, height));
                GUILayout.Label("Memory " + j + ":");
                ShowMemory(levelData.memories[j]);
                GUILayout.EndArea();
                x += 200;
            }

            starty += height + 20;
        }
    }

    void OnGUI()
    {
        // The view is drawn before the buttons, so a load or delete only shows up on a later GUI
        // pass.
        ShowGame();
        // Because these are chained with else, at most one of save, load or delete runs per GUI
        // pass.
        if (GUI.Button(new Rect(10, 10, 100, 40), "Save"))
        {
            var saved = SaveData.Current.Save(false, false);
            Debug.Log("save? " + saved);
        }
        else if (GUI.Button(new Rect(10, 60, 100, 40), "Load"))
        {
            SaveData.LoadAndMakeCurrent(SaveData.GetDefaultName());
        }
        else if (GUI.Button(new Rect(10, 110, 100, 40), "Delete"))
        {
            SaveData.Current.Delete();
        }
    }
}
