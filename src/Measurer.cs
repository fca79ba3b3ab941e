/*
 * Benchmarks rendering by drawing a mesh a set number of times after each camera render, and
 * timing the gap between renders in milliseconds per sample. Every 0.1 s of game time the latest
 * value is recorded. Once 21 values are collected, they are written one per line to a text file
 * and the application quits.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class Measurer : MonoBehaviour
{
    public MeshFilter mesh;
    public Material material;
    public int samples = 1;
    float m_LastDelta = 0;
    float lastFrameTime;
    string m_Label;

    private List<float> frames;

    void Awake()
    {
        frames = new List<float>(30);
        Application.targetFrameRate = 120;
    }

    float m_LastTime;
    bool timeSet = false;
    float timeSinceUpdate;

    void Update()
    {
        timeSinceUpdate += Time.deltaTime;
        if (timeSinceUpdate >= 0.1f)
        {
            timeSinceUpdate = 0;
            frames.Add(m_LastDelta);
            if (frames.Count > 20)
            {
                StreamWriter writer = File.CreateText("/sdcard/gunstorm_fps.txt");
                writer.AutoFlush = false;
                foreach (float frameDelta in frames)
                {
                    writer.WriteLine(frameDelta);
                }
                writer.Flush();
                writer.Close();
                Application.Quit();
            }
        }
    }

    void OnPostRender()
    {
        // The first render only stamps the time, so the first recorded value can be 0.
        if (!timeSet)
        {
            m_LastDelta = 0;
            lastFrameTime = Time.realtimeSinceStartup;
            timeSet = true;

        }
        else
        {
            // Real time elapsed since the previous render, scaled to milliseconds and divided by
            // samples. For example, 20 ms with 4 samples gives 5.
            float delta = (Time.realtimeSinceStartup - lastFrameTime) * 1000 / (samples);
            m_LastDelta = delta;
            m_Label = delta.ToString() + "ms";
            lastFrameTime = Time.realtimeSinceStartup;
        }

        material.SetPass(0);
        for (int i = 0; i < samples; ++i)
        {
            var m = Matrix4x4.identity;
            m.SetTRS(new Vector3(0, 0, 0), Quaternion.identity, Vector3.one * 1f);
            Graphics.DrawMeshNow(mesh.mesh, m);
        }
    }


    void OnGUI()
    {
        GUI.Label(new Rect(0, 0, 100, 50), m_Label);
    }

}
