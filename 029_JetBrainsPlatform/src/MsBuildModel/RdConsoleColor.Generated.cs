/*
 * Console colors with None at 0, so each color is one above its System.ConsoleColor number (Black
 * is 1 here and 0 there); a plain integer cast between the two lands one color off.
 */
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;

namespace JetBrains.Platform.MsBuildModel
{
public enum RdConsoleColor
{
  None = 0,
  Black = 1,
  DarkBlue = 2,
  DarkGreen = 3,
  DarkCyan = 4,
  DarkRed = 5,
  DarkMagenta = 6,
  DarkYellow = 7,
  Gray = 8,
  DarkGray = 9,
  Blue = 10,
  Green = 11,
  Cyan = 12,
  Red = 13,
  Magenta = 14,
  Yellow = 15,
  White = 16,
}
}
