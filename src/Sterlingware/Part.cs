using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;

namespace Sterlingware.Silverlight
{
    // A physics body and geometry with a visual that follows them on a Canvas
    public class Part : UserControl
    {
        // Holds the outline and whatever content is set or added over it
        private Grid _layoutRoot = new Grid();
        protected System.Windows.Shapes.Polygon Outline = new System.Windows.Shapes.Polygon();

        public Body Body { get; private set; }
        public Geom Geom { get; private set; }
        public RotateTransform RotateTransform { get; private set; }
        public ScaleTransform ScaleTransform { get; private set; }

        // A regular polygon of the given number of corners on a circle of the given radius
        public Part(string name, int sides, float radius, float mass, float gridCellSize, PhysicsSimulator s)
            : this(name, getRegularVertices(sides, radius), mass, gridCellSize, s)
        {
        }

        public Part(string name, Vertices v, float mass, float gridCellSize, PhysicsSimulator s)
        {
            Name = name;
            // Centred on the centroid, so that the body's position is the shape's centre
            Vector2 centroid = getCentroid(v);
            Vertices centred = new Vertices();
            for (int i = 0; i < v.Count; i++)
            {
                centred.Add(v[i] - centroid);
                Outline.Points.Add(new Point(centred[i].X, centred[i].Y));
            }
            Body = BodyFactory.Instance.CreatePolygonBody(s, centred, mass);
            Geom = GeomFactory.Instance.CreatePolygonGeom(s, Body, centred, gridCellSize);
            Geom.Tag = this;

            Outline.Stroke = new SolidColorBrush(Colors.White);
            Outline.StrokeThickness = 2;
            _layoutRoot.Children.Add(Outline);
            Content = _layoutRoot;

            ScaleTransform = new ScaleTransform();
            RotateTransform = new RotateTransform();
            TransformGroup transforms = new TransformGroup();
            transforms.Children.Add(ScaleTransform);
            transforms.Children.Add(RotateTransform);
            RenderTransform = transforms;
        }

        // Replace the visual
        public void SetContent(UIElement content)
        {
            _layoutRoot.Children.Clear();
            _layoutRoot.Children.Add(content);
        }

        // Add a visual over the others
        public void AddContent(UIElement content)
        {
            _layoutRoot.Children.Add(content);
        }

        // Move the visual to the body
        public void Update()
        {
            Canvas.SetLeft(this, Body.Position.X);
            Canvas.SetTop(this, Body.Position.Y);
            RotateTransform.Angle = MathHelper.ToDegrees(Body.Rotation);
        }

        private static Vertices getRegularVertices(int sides, float radius)
        {
            Vertices v = new Vertices();
            for (int i = 0; i < sides; i++)
            {
                double angle = 2 * Math.PI * i / sides;
                v.Add(new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle)));
            }
            return v;
        }

        // Centre of the area enclosed by the vertices
        private static Vector2 getCentroid(Vertices v)
        {
            float area = 0, x = 0, y = 0;
            for (int i = 0; i < v.Count; i++)
            {
                Vector2 a = v[i];
                Vector2 b = v[(i + 1) % v.Count];
                float cross = a.X * b.Y - b.X * a.Y;
                area += cross;
                x += (a.X + b.X) * cross;
                y += (a.Y + b.Y) * cross;
            }
            return new Vector2(x / (3 * area), y / (3 * area));
        }
    }
}
