/*
 * Trace level flags. TraceLevelMask ORs the four non-zero bits into 0xF, so masking with it drops
 * any other bits.
 */
using System;

namespace Xceed.SSH.Core
{
  [Flags]
  public enum SSHTraceLevel
  {
    Off = 0x0,
    Minimal = 0x1,
    Normal = 0x2,
    Detailed = 0x4,
    Diagnostic = 0x8,
    TraceLevelMask = Minimal | Normal | Detailed | Diagnostic,
  }
}
