/*
 * Simulates a tag reader for tests. A grid of 96 tags lies over a picture, and moving the mouse
 * moves a reader icon that reports each unread tag under it through FindTag. Each tag slot holds
 * MaxValue when not yet read, the read time while present, or MinValue when lost or unused. A
 * one-second timer reports a tag through LostTag once it has been present for 3 seconds, and after
 * that the tag cannot be found again until Clear resets the grid. The static flags, set from
 * outside, control how activation raises Connected and how closing raises Disconnected.
 */
using System;
using System.Windows.Forms;
using ReaderLibrary;

namespace Collector
{
  public partial class TestForm : Form
  {
    /// <summary>
    /// While true, closing only hides the form so it can be shown again.
    /// </summary>
    public static bool Running = true;
    /// <summary>
    /// A one-shot flag that the next activation consumes.
    /// </summary>
    public static bool Start = false;
    public static int ReaderID = 0;

    public event TagEventHandler Connected;
    public event TagEventHandler Disconnected;
    public event TagEventHandler FindTag;
    public event TagEventHandler LostTag;

    private DateTime[] _tagList = new DateTime[96];

    public TestForm()
    {
      InitializeComponent();

      pictureBox2.Parent = pictureBox1;
      // Resets the grid once; radioButton1 starts checked, so the form opens in four-tag mode.
      button1_Click(null, null);
    }

    private string getTagID(int index)
    {
      // The index is padded to two digits, e.g. index 5 ends in "05"; indices 0 to 95 keep every
      // ID the same length.
      return "E200000000000000000000" + index.ToString("00");
    }

    private void button1_Click(object sender, EventArgs e)
    {
      label1.Text = "0";
      for (int i = 0; i < 96; i++)
        _tagList[i] = DateTime.MaxValue;
      pictureBox2.Location = new System.Drawing.Point(0, 0);
      // Four-tag mode disables every slot and then enables four. With index = v*12+h, slots 13,
      // 22, 73 and 82 are columns 1 and 6 with rows 1 and 10.
      if (radioButton1.Checked == true)
      {
        // 不要な部分を削除
        for (int i = 0; i < 96; i++)
          _tagList[i] = DateTime.MinValue;
        _tagList[13] = DateTime.MaxValue;
        _tagList[22] = DateTime.MaxValue;
        _tagList[82] = DateTime.MaxValue;
        _tagList[73] = DateTime.MaxValue;
      }
    }

    private void TestForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (Running == true)
      {
        timer1.Stop();
        if (Disconnected != null)
        {
          Disconnected(this, new TagEventArgs("", ReaderID));
        }
        this.Hide();
        // Cancelling keeps the form alive for reuse; when Running is false the close goes ahead.
        e.Cancel = true;
      }
    }

    private void TestForm_Activated(object sender, EventArgs e)
    {
      if (Start == true)
      {
        Start = false;
        timer1.Start();
        if (Connected != null)
        {
          Connected(this, new TagEventArgs("", ReaderID));
        }
      }
    }

    private void timer1_Tick(object sender, EventArgs e)
    {
      for (int i = 0; i < 96; i++)
      {
        if (_tagList[i] < DateTime.MaxValue && _tagList[i] > DateTime.MinValue)
        {
          // The 3-second limit is checked once per 1000 ms tick, so a loss is reported 3 to 4
          // seconds after the find.
          if ((DateTime.Now - _tagList[i]).TotalSeconds >= 3)
          {
            _tagList[i] = DateTime.MinValue;
            if (LostTag != null)
            {
              LostTag(this, new TagEventArgs(getTagID(i), ReaderID));
            }
          }
        }
      }
    }

    private void TestForm_Deactivate(object sender, EventArgs e)
    {
    }

    private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
    {
      pictureBox2.Location = new System.Drawing.Point(e.X - 40, e.Y - 40);

      // 読み取り座標の決定
      if (84 <= e.X && e.X < 284 && e.Y < 192)
      {
        // The reader covers 40 px each way. For x = 184 and y = 100 this gives rows 60/16 = 3 to
        // 140/16 = 8 and columns 60/25 = 2 to 140/25 = 5. The clamps keep edge positions inside
        // the grid.
        int h1 = (e.Y - 40) / 16;
        int h2 = (e.Y + 40) / 16;
        if (h1 < 0) h1 = 0;
        if (h2 > 11) h2 = 11;
        int v1 = (e.X - 40 - 84) / 25;
        int v2 = (e.X + 40 - 84) / 25;
        if (v1 < 0) v1 = 0;
        if (v2 > 7) v2 = 7;

        for (int h = h1; h <= h2; h++)
        {
          for (int v = v1; v <= v2; v++)
          {
            // Column-major order: the highest index is 7*12+11 = 95, the last slot.
            int i = v * 12 + h;
            if (_tagList[i] == DateTime.MaxValue)
            {
              _tagList[i] = DateTime.Now;
              // The counter is kept only as label text and is parsed back on each find.
              label1.Text = (int.Parse(label1.Text) + 1).ToString();
              if (FindTag != null)
              {
                FindTag(this, new TagEventArgs(getTagID(i), ReaderID));
              }
            }
          }
        }
      }
    }

    private void radioButton1_CheckedChanged(object sender, EventArgs e)
    {
      // CheckedChanged fires whether radioButton1 becomes checked or unchecked, so switching
      // between modes in either direction resets the grid.
      button1.PerformClick();
    }
  }
}
