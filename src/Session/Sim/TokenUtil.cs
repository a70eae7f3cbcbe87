using System;
using System.Linq;
using System.Text;
using Game.Util;
using UnityEngine;
using System.Linq.Expressions;
using Game.Services;
using MideTra.Util;
using Game.Services.Settings;

namespace Game.Session.Sim
{
  public static class TokenUtil
  {
    /// <summary>
    /// Shared builder without locking; each method must end with ToStringAndReset so the next call
    /// starts empty.
    /// </summary>
    private static StringBuilder _sb = new StringBuilder();

    public static string GetTokenLoc(TokenType type)
    {
      _sb.Append("ui.token.");
      _sb.Append(type.ToString().ToLowerInvariant());
      return Loc.Get(_sb.ToStringAndReset());
    }

    public static string GetTokenNumLoc(TokenType type, int qty, bool prependPlus = false)
    {
      _sb.Append("ui.token.");
      _sb.Append(type.ToString().ToLowerInvariant());
      _sb.Append(".num");
      string num = Loc.FormatNumber(qty);
      // A plus sign is added only for positive quantities when asked; zero and negatives are shown
      // unchanged.
      string display = (qty > 0 && prependPlus) ? "+" + num : num;
      return Loc.GetPluralized(_sb.ToStringAndReset(), qty, "num", display);
    }

    public static string GetTokenNumWithIcon(TokenType type, int qty)
    {
      _sb.Append("ui.withicon.");
      _sb.Append(type.ToString().ToLowerInvariant());
      return Loc.Get(_sb.ToStringAndReset(), "x", qty);
    }
  }
}
