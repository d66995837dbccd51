/*
 * Traces sound rays from a speaker bouncing inside a rectangular room and marks, for each ray, how
 * strongly it reaches a microphone. Button_Click reads the room size, the speaker and microphone
 * positions, absorption and ray count from text boxes and check boxes, then scales the room into
 * the drawing area. It fans count rays evenly around the speaker, reflects each off the walls, and
 * lowers its opacity per bounce until it falls to minremain. Segments go into the all array and
 * one Ellipse per ray goes into result, so the next click can remove them using lasttimei and
 * lasttimej. The drawing helpers and the mouse handler share one mapping between room units and
 * pixels: scale by room.Width/width or room.Height/length, then offset by half the spare space so
 * the room sits centred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Reflection
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly Regex _regExp = new Regex(@"\d");
        /// <summary>
        /// Ray count of the previous run; zero means nothing has been drawn yet, so Button_Click
        /// skips its clearing step.
        /// </summary>
        private int lasttimei;
        /// <summary>
        /// Final segment index of the most recently traced ray, used as the inner bound when
        /// clearing old lines.
        /// </summary>
        private int lasttimej;
        /// <summary>
        /// Room length (y extent) and width (x extent) in room units, with speaker (sx, sy) and
        /// microphone (mx, my) in the same units.
        /// </summary>
        private double length = 200, width = 200, sx = 50, sy = 30, mx = 100, my = 100;
        private int count = 10;
        /// <summary>
        /// absort is the fraction of strength lost per bounce: 0.2 keeps 80% at each reflection.
        /// </summary>
        private double absort = 0.2, maxsize = 250;
        /// <summary>
        /// Pixel size given to the longer side of the room when it is scaled.
        /// </summary>
        private int roomsize = 250;

        private double circlesize = 60;
        
        /// <summary>
        /// minremain is the strength at which a ray stops bouncing; mindistance is the pixel radius
        /// around the microphone that counts as a hit.
        /// </summary>
        private double standardistance = 20, mindistance = 20, minremain = 0.1;
        /// <summary>
        /// Rotates the whole fan of rays by this many radians.
        /// </summary>
        private double offset = 1;
        /// <summary>
        /// Pixel distance from the speaker centre to the microphone centre, which reflected path
        /// lengths are compared against.
        /// </summary>
        private double BaseDistance;
        
        private double showmultiply = 3;

        private double[] SumDistance = new double[100000];
        /// <summary>
        /// The second dimension also caps segments per ray: the bounce loop stops at index 9999
        /// even when absort is zero and strength never decays.
        /// </summary>
        private Line[,] all = new Line[10000, 10000];
        private Ellipse[] result = new Ellipse[10000];

        /// <summary>
        /// Builds a circle centred on room point (x, y) by mapping it to pixels and subtracting
        /// half the circle size from both margins.
        /// </summary>
        public Ellipse circledrawoffset(double x, double y, double opa)
        {
            Ellipse mycircle = new Ellipse()
            {
                Width = circlesize,
                Height = circlesize,
                Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#DA843C"),

                Margin = new Thickness(x * room.Width / width + (mainregion.Width - room.Width) / 2 - circlesize / 2,
                                              y * room.Height / length + (mainregion.Height - room.Height) / 2 - circlesize / 2, 0, 0)
            };
            // Example: strength 0.2 gives opacity 0.6, while 0.5 gives 1.5 and is clamped to 1.
            double opacity = opa * showmultiply;
            if (opacity > 1)
            {
                opacity = 1;
            }
            mycircle.Opacity = opacity;
            return mycircle;

        }

        /// <summary>
        /// Perpendicular distance from (x0, y0) to the infinite line through (x1, y1) and (a, b),
        /// so points beyond a segment's ends can still lie close.
        /// </summary>
        public double distance(double x0, double y0, double a, double b, double x1, double y1)
        {
            // After these subtractions, (a, b) is the direction vector of the line.
            a -= x1;
            b -= y1;
            return Math.Abs((b * (x0 - x1) - a * (y0 - y1)) / Math.Sqrt(b * b + a * a));
        }

        public double Distance2Point(double x0, double y0, double x1, double y1)
        {
            return Math.Sqrt(Math.Pow(x1 - x0, 2) + Math.Pow(y1 - y0, 2));
        }
        /// <summary>
        /// Maps both room-unit end points to pixels with the same centring offset as
        /// circledrawoffset.
        /// </summary>
        public Line linedrawoffset(double x1, double y1, double x2, double y2, double opaci)
        {
            Line myline = new Line();

            myline.Stroke = Brushes.White;
            myline.StrokeThickness = 1;
            myline.X1 = x1 * room.Width / width + (mainregion.Width - room.Width) / 2;
            myline.X2 = x2 * room.Width / width + (mainregion.Width - room.Width) / 2;

            myline.Y1 = y1 * room.Height / length + (mainregion.Height - room.Height) / 2;
            myline.Y2 = y2 * room.Height / length + (mainregion.Height - room.Height) / 2;
            myline.Opacity = opaci * 0.5;
            return myline;
        }
        /// <summary>
        /// Keeps input only if its last character is a digit, or if it is a '.' while the box has
        /// none yet; anything else is dropped. Example: '.' into '12' passes, '.' into '1.2' is
        /// rejected, and 'a' is rejected.
        /// </summary>
        private void wid_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool addOk = false;
            if (e.Text == "." && !((TextBox)sender).Text.Contains("."))
            {
                addOk = true;
            }
            if (!(char.IsDigit(e.Text, e.Text.Length - 1) || addOk))
            {
                e.Handled = true;
            }
        }

        private void spx_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool addOk = false;
            if (e.Text == "." && !((TextBox)sender).Text.Contains("."))
            {
                addOk = true;
            }
            if (!(char.IsDigit(e.Text, e.Text.Length - 1) || addOk))
            {
                e.Handled = true;
            }
        }

        private void spy_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool addOk = false;
            if (e.Text == "." && !((TextBox)sender).Text.Contains("."))
            {
                addOk = true;
            }
            if (!(char.IsDigit(e.Text, e.Text.Length - 1) || addOk))
            {
                e.Handled = true;
            }
        }

        private void mpx_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool addOk = false;
            if (e.Text == "." && !((TextBox)sender).Text.Contains("."))
            {
                addOk = true;
            }
            if (!(char.IsDigit(e.Text, e.Text.Length - 1) || addOk))
            {
                e.Handled = true;
            }
        }


        private void mpy_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool addOk = false;
            if (e.Text == "." && !((TextBox)sender).Text.Contains("."))
            {
                addOk = true;
            }
            if (!(char.IsDigit(e.Text, e.Text.Length - 1) || addOk))
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// This box also accepts a decimal point; Button_Click truncates the parsed value to an
        /// int.
        /// </summary>
        private void countbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool addOk = false;
            if (e.Text == "." && !((TextBox)sender).Text.Contains("."))
            {
                addOk = true;
            }
            if (!(char.IsDigit(e.Text, e.Text.Length - 1) || addOk))
            {
                e.Handled = true;
            }
        }

        private void absortbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool addOk = false;
            if (e.Text == "." && !((TextBox)sender).Text.Contains("."))
            {
                addOk = true;
            }
            if (!(char.IsDigit(e.Text, e.Text.Length - 1) || addOk))
            {
                e.Handled = true;
            }
        }

        private void len_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool addOk = false;
            if (e.Text == "." && !((TextBox)sender).Text.Contains("."))
            {
                addOk = true;
            }
            if (!(char.IsDigit(e.Text, e.Text.Length - 1) || addOk))
            {
                e.Handled = true;
            }
        }


        private void len_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void len_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Clears the previous drawing, reads the inputs, scales the room, then traces and draws
        /// every ray and its circle.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //
            // 先纯粹的把一些需要操作的值转换来
            //

            if (lasttimei != 0)
            {
                // Both bounds are inclusive and come from the previous run, so this clearing must
                // happen before lasttimei and lasttimej are overwritten.
                for (int i = 0; i <= lasttimei; i++)
                {
                    mainregion.Children.Remove(result[i]);

                    for (int j = 0; j <= lasttimej; j++)
                    {
                        mainregion.Children.Remove(all[i, j]);
                    }
                }
            }

            // An empty box keeps the previous value, so settings carry over between clicks.
            if (len.Text != "")
            {
                length = Convert.ToDouble(len.Text);
            }
            if (wid.Text != "")
            {
                width = Convert.ToDouble(wid.Text);
            }
            if (spx.Text != "")
            {
                sx = Convert.ToDouble(spx.Text);
            }
            if (spy.Text != "")
            {
                sy = Convert.ToDouble(spy.Text);
            }
            if (mpx.Text != "")
            {
                mx = Convert.ToDouble(mpx.Text);
            }
            if (mpy.Text != "")
            {
                my = Convert.ToDouble(mpy.Text);
            }
            // These checks come after parsing, so a checked box overrides the typed coordinate
            // with the room's centre.
            if (spxc.IsChecked == true)
            {
                sx = width / 2;
            }
            if (spyc.IsChecked == true){
                sy = length / 2;
            }
            if (mpxc.IsChecked == true)
            {
                mx = width / 2;
            }
            if (mpyc.IsChecked == true)
            {
                my = length / 2;
            }
            if (absortbox.Text != "")
            {
                absort = Convert.ToDouble(absortbox.Text);
            }
            if (countbox.Text != "")
            {
                count = (int)Convert.ToDouble(countbox.Text);
            }

            //
            // 将长宽比列进小界面
            //

            if (width > length)
            {
                // Example: width 200 and length 100 give a 250 by 125 pixel room and
                // standardistance 50.
                room.Width = roomsize;
                room.Height = length / width * roomsize;
                standardistance = room.Width / 5;
            }
            else
            {
                room.Width = width / length * roomsize;
                room.Height = roomsize;
                standardistance = room.Height / 5;
            }

            // More rays shrink the hit radius: with standardistance 50, count 10 gives 150 pixels
            // and count 30 gives 50.
            mindistance = standardistance / (count / 30.0);

            //
            // 放置空间内容
            //

            Thickness thick = room.Margin;
            // Centres the room inside mainregion; the same offset is reused by every room-to-pixel
            // mapping.
            thick.Left = (mainregion.Width - room.Width) / 2;
            thick.Top = (mainregion.Height - room.Height) / 2;
            room.Margin = thick;

            thick.Left = mx * room.Width / width + (mainregion.Width - room.Width) / 2 - micro.Width / 2;
            thick.Top = my * room.Height / length + (mainregion.Height - room.Height) / 2 - micro.Height / 2;
            micro.Margin = thick;

            thick.Left = sx * room.Width / width + (mainregion.Width - room.Width) / 2 - speaker.Width / 2;
            thick.Top = sy * room.Height / length + (mainregion.Height - room.Height) / 2 - speaker.Height / 2;
            speaker.Margin = thick;

            // Measured between element centres in pixels, the same units as the drawn segments.
            BaseDistance = Distance2Point(speaker.Margin.Left + speaker.Width / 2, speaker.Margin.Top + speaker.Height / 2, micro.Margin.Left + micro.Width / 2, micro.Margin.Top + micro.Height / 2);

            //
            // 画线开始
            //
            double anglestep = 2 * Math.PI / count;
            lasttimei = count;
            for (int i = 0; i < count; i++)
            {
                double opaci = 1;
                // Each ray's angle is i * anglestep + offset, so count rays split the full circle
                // evenly.
                Vector v = new Vector(Math.Cos(i * anglestep + offset), Math.Sin(i * anglestep + offset));
                
                Point p = new Point(sx, sy);
                Point p3 = new Point(0, 0);

                // Parametric distances along v to the walls y = 0, y = length, x = 0 and x =
                // width.
                double dis1 = (0 - p.Y) / v.Y;
                double dis2 = (length - p.Y) / v.Y;
                double dis3 = (0 - p.X) / v.X;
                double dis4 = (width - p.X) / v.X;

                int timej = 0;

                // From a point inside the room, only the first wall reached has a hit point
                // strictly inside the other axis range, so this ordered check finds the nearest
                // wall. A hit exactly on a corner matches no branch and leaves p3 at the origin.
                if (dis1 > 0 && (p.X + dis1 * v.X) > 0 && (p.X + dis1 * v.X) < width)
                {
                    p3 = new Point(p.X + dis1 * v.X, 0);
                    // Reflecting flips the velocity component that is normal to the wall that was
                    // hit.
                    v.Y = -v.Y;
                }
                else if (dis2 > 0 && (p.X + dis2 * v.X) > 0 && (p.X + dis2 * v.X) < width)
                {
                    p3 = new Point(p.X + dis2 * v.X, length);
                    v.Y = -v.Y;
                }
                else if (dis3 > 0 && (p.Y + dis3 * v.Y) > 0 && (p.Y + dis3 * v.Y) < length)
                {
                    p3 = new Point(0, p.Y + dis3 * v.Y);
                    v.X = -v.X;
                }
                else if (dis4 > 0 && (p.Y + dis4 * v.Y) > 0 && (p.Y + dis4 * v.Y) < length)
                {
                    p3 = new Point(width, p.Y + dis4 * v.Y);
                    v.X = -v.X;

                }

                // The first segment runs from the speaker to the first wall, at full strength.
                all[i, timej] = linedrawoffset(p.X, p.Y, p3.X, p3.Y, opaci);

                // The first wall hit; the ray's circle is drawn here, and the value is not updated
                // by later bounces.
                Point lastpoint = p3;

                mainregion.Children.Add(all[i, timej]);

                // Example: with absort 0.2, strength after k bounces is 0.8^k; 0.8^10 is about
                // 0.107 and still passes, 0.8^11 is about 0.086, so segment 11 is drawn last.
                while (opaci > minremain && timej < all.GetLength(1) - 1)
                {
                    timej++;

                    opaci *= (1 - absort);
                    p = p3;
                    p3 = new Point(0, 0);

                    // p now lies on a wall, so that wall's distance is zero and the strict > 0
                    // test rules it out.
                    dis1 = (0 - p.Y) / v.Y;
                    dis2 = (length - p.Y) / v.Y;
                    dis3 = (0 - p.X) / v.X;
                    dis4 = (width - p.X) / v.X;

                    if (dis1 > 0 && (p.X + dis1 * v.X) > 0 && (p.X + dis1 * v.X) < width)
                    {
                        p3 = new Point(p.X + dis1 * v.X, 0);
                        v.Y = -v.Y;
                    }
                    else if (dis2 > 0 && (p.X + dis2 * v.X) > 0 && (p.X + dis2 * v.X) < width)
                    {

                        p3 = new Point(p.X + dis2 * v.X, length);
                        v.Y = -v.Y;
                    }
                    else if (dis3 > 0 && (p.Y + dis3 * v.Y) > 0 && (p.Y + dis3 * v.Y) < length)
                    {
                        p3 = new Point(0, p.Y + dis3 * v.Y);
                        v.X = -v.X;
                    }
                    else if (dis4 > 0 && (p.Y + dis4 * v.Y) > 0 && (p.Y + dis4 * v.Y) < length)
                    {
                        p3 = new Point(width, p.Y + dis4 * v.Y);
                        v.X = -v.X;

                    }

                    all[i, timej] = linedrawoffset(p.X, p.Y, p3.X, p3.Y, opaci);

                    mainregion.Children.Add(all[i, timej]);

                    
                }
                //assigned the last time

                int last = timej;

                // Accumulates the travelled path length in pixels, since segments are stored in
                // screen coordinates.
                double timer = 0;
                bool hit = false;
                // At segment index t, op becomes (1 - absort)^(t + 1), one factor more than that
                // segment's drawn strength.
                double op = 1-absort;

                double closeness = 1;

                Line firstsegment = all[i, 0];
                // The first segment is added without a hit test, so the direct speaker-to-wall leg
                // never counts as reaching the microphone.
                timer += Distance2Point(firstsegment.X1, firstsegment.Y1, firstsegment.X2, firstsegment.Y2);

                for (int times = 1; times < last+1; times++)
                {
                    // first index is 1

                    Line segment = all[i, times];
                    op *= (1 - absort);

                    // Tests the microphone centre against the full line through the segment, not
                    // only the part between its ends.
                    double microdistance = distance(micro.Margin.Left + micro.Width / 2, micro.Margin.Top + micro.Height / 2, segment.X2, segment.Y2, segment.X1, segment.Y1);

                    if (microdistance < mindistance)
                    {
                        hit = true;
                        // On a hit, the added length runs from the segment's end point to the
                        // microphone, replacing the segment's own length.
                        timer += Distance2Point(segment.X2, segment.Y2, micro.Margin.Left + micro.Width / 2, micro.Margin.Top + micro.Height / 2);

                        // Ranges from 0 at the edge of the hit radius up to 1 when the line passes
                        // exactly through the microphone centre.
                        closeness = 1 - microdistance / mindistance;

                        // Only the first segment that passes near the microphone counts.
                        break;
                      

                    }

                    timer += Distance2Point(segment.X1, segment.Y1, segment.X2, segment.Y2);
                   
                }

                if (hit)
                {
                    // Example: BaseDistance 100, path 400, op 0.64 and closeness 0.5 give 0.25 *
                    // 0.64 * 0.5 = 0.08, shown at opacity 0.24.
                    timer = BaseDistance / timer * op*closeness;
                }
                else
                {
                    timer = 0;
                }

                result[i] = circledrawoffset(lastpoint.X, lastpoint.Y, timer);

                mainregion.Children.Add(result[i]);



                // Overwritten on every ray, so after the loop it holds the last ray's final index.
                lasttimej = timej;



            }



        }

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void mainregion_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves the crosshair lines to the cursor and labels them with its position in room
            // units.
            Point p = Mouse.GetPosition(mainregion);
            trackingx.X1 = p.X;
            trackingx.X2 = p.X;
            trackingy.Y1 = p.Y;
            trackingy.Y2 = p.Y;
            // Inverse of the room-to-pixel mapping: remove the centring offset, then scale by
            // width/room.Width.
            toadox.Content = (p.X - (mainregion.Width - room.Width) / 2) * width / room.Width;
            Thickness thick = toadox.Margin;
            thick.Left = p.X - toadox.ActualWidth / 2;
            toadox.Margin = thick;
            toadoy.Content = (p.Y - (mainregion.Height - room.Height) / 2) * length / room.Height;
            Thickness thicky = toadoy.Margin;
            thicky.Top = p.Y - 12;
            // Places the y label just left of the region so that its right edge stays at a fixed
            // position whatever its width.
            thicky.Left = -(toadoy.ActualWidth - 6) - 16;
            toadoy.Margin = thicky;
        }
    }
}
