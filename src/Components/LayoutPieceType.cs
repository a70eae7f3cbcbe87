/*
 * Names the three kinds of layout piece: plain layout, grime and border.
 */
using UnityEngine;
using Game.Session.Assets;
using Game.Entities.Config;
using Game.Services.Platform;

namespace Game.Components
{
    public enum LayoutPieceType
    {
        LayoutPiece,
        GrimePiece,
        BorderPiece,
    }
}
