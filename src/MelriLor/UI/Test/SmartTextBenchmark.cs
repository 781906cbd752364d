/*
 * Times 10000 layouts of one rich-text string with Unity's TextGenerator and then with
 * SmartTextGenerator. Both use the same settings and an OS Arial font at size 16. The elapsed
 * milliseconds and their ratio are written into a UI Text. One populate of each runs before timing
 * starts.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace MelriLor.UI.Test
{
    public class SmartTextBenchmark : MonoBehaviour
    {
        /// <summary>
        /// The sample mixes nested bold and italic tags with a newline, so both generators handle
        /// tags and line breaks.
        /// </summary>
        private const string benchMarkText = "Abc<b>bold <i>nested italic</i> \n blah</b> ";

        [SerializeField] private Text m_text;
        
        public void StartBenchmark()
        {
            TextGenerationSettings settings = new TextGenerationSettings();
            settings.font = Font.CreateDynamicFontFromOSFont("Arial", 16);
            settings.richText = true;

            SmartTextGenerator smartTextGenerator = new SmartTextGenerator();
            TextGenerator textGenerator = new TextGenerator();

            smartTextGenerator.Populate(benchMarkText, settings, null);
            textGenerator.Populate(benchMarkText, settings);
            
            // Time.realtimeSinceStartup keeps advancing within a frame, unlike Time.time, so it
            // can measure this synchronous loop.
            TimeSpan d = TimeSpan.FromSeconds(Time.realtimeSinceStartup);
            
            const int iterationCount = 10000;
            for (int i = 0; i < iterationCount; ++i)
            {
                // Invalidate before each Populate makes the generator lay the text out again
                // rather than reuse its previous result for the same input.
                textGenerator.Invalidate();
                textGenerator.Populate(benchMarkText, settings);
            }

            TimeSpan e = TimeSpan.FromSeconds(Time.realtimeSinceStartup);
            double firstElapsed = (e - d).TotalMilliseconds;
            string str = "Unity Text layout " + iterationCount +" iteration: " + firstElapsed + "ms\n";

            d = TimeSpan.FromSeconds(Time.realtimeSinceStartup);
            for (int i = 0; i < iterationCount; ++i)
            {
                smartTextGenerator.Invalidate();
                smartTextGenerator.Populate(benchMarkText, settings, null);
            }
            
            e = TimeSpan.FromSeconds(Time.realtimeSinceStartup);
            double secondElapsed = (e - d).TotalMilliseconds;            
            str += "Smart Text layout " + iterationCount + " iteration: " + secondElapsed + "ms\n";
            // This is the SmartText time divided by the Unity time: 200 ms against 50 ms prints
            // "4x slower". A ratio below 1 still carries the word "slower".
            str += "MelriLor.SmartText vs Unity.Text = " + secondElapsed / firstElapsed + "x slower";

            m_text.text = str;
        }

    }
}
