/*
 * Makes the static members of Game.Game (ctx, serv, settings) usable by their simple names in every file.
 */
global using static Game.Game;
