using System;
using System.Drawing;
using System.Windows.Forms;

using LorlaLor.Math;
using LorlaLor.Drawing.RenderSystem;

/// <summary>
/// Plays the host's part for the library: a window as the render target, its paint and resize.
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        Form form = new Form();
        form.Text = "LorlaLor OpenGL example";
        form.ClientSize = new Size(800, 600);

        LorlaLor.Drawing.OpenGL.RenderSystem.RenderSystem renderSystem = new LorlaLor.Drawing.OpenGL.RenderSystem.RenderSystem();
        RenderSystemCreateArgs createArgs = new RenderSystemCreateArgs();
        createArgs.RenderTarget = form;
        createArgs.BackgroundColor = Color.FromArgb(40, 60, 90);
        CameraCreateArgs cameraArgs = new CameraCreateArgs();
        cameraArgs.EyePt = new Vector3(0.0f, 0.0f, -10.0f);
        cameraArgs.LookAt = Vector3.Zero;
        cameraArgs.Fov = 45.0f;
        cameraArgs.NearClip = 0.1f;
        cameraArgs.FarClip = 100.0f;
        createArgs.CameraCreateArgs = cameraArgs;
        renderSystem.Initialize(createArgs);

        Console.WriteLine("MaxVertices: " + renderSystem.MaxVertices);
        Console.WriteLine("MaxIndices: " + renderSystem.MaxIndices);
        Console.WriteLine("ShadersEnabled: " + renderSystem.ShadersEnabled);
        Console.WriteLine("RenderingContext: 0x" + renderSystem.RenderingContext.ToString("X"));

        // After Initialize the target is the render system's own GL control.
        Control view = createArgs.RenderTarget;
        RenderSystemDrawArgs drawArgs = new RenderSystemDrawArgs();
        view.Paint += delegate
        {
            renderSystem.BeginRender(drawArgs);
            renderSystem.EndRender();
        };
        view.Resize += delegate { renderSystem.Reset(); };

        Application.Run(form);
    }
}
