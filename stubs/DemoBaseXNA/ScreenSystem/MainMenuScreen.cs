/*
 * A small stand-in for Farseer Physics 2's DemoBaseXNA sample framework: the main menu. It draws
 * its entries with the selected one marked "> " in its text. Up and Down on pad one move the
 * selection; A picks it: the exit entry ends the game, another replaces the menu with its screen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DemoBaseXNA.ScreenSystem
{
    public class MainMenuScreen : GameScreen
    {
        private readonly List<string> _names = new List<string>();
        private readonly List<GameScreen> _screens = new List<GameScreen>();
        private readonly List<bool> _exits = new List<bool>();
        private int _selected;

        public void AddMainMenuItem(string name, GameScreen screen)
        {
            AddMainMenuItem(name, screen, false);
        }

        public void AddMainMenuItem(string name, GameScreen screen, bool exit)
        {
            _names.Add(name);
            _screens.Add(screen);
            _exits.Add(exit);
        }

        public override void HandleInput(InputState input)
        {
            if (_names.Count == 0)
            {
                return;
            }
            if (input.IsNewButtonPress(Buttons.DPadUp))
            {
                _selected = (_selected + _names.Count - 1) % _names.Count;
            }
            if (input.IsNewButtonPress(Buttons.DPadDown))
            {
                _selected = (_selected + 1) % _names.Count;
            }
            if (input.IsNewButtonPress(Buttons.A))
            {
                if (_exits[_selected])
                {
                    ScreenManager.Game.Exit();
                }
                else if (_screens[_selected] != null)
                {
                    ScreenManager.RemoveScreen(this);
                    ScreenManager.AddScreen(_screens[_selected]);
                }
            }
            base.HandleInput(input);
        }

        public override void Draw(GameTime gameTime)
        {
            Vector2 position = ScreenManager.ScreenCenter - new Vector2(100, _names.Count * 15);
            ScreenManager.SpriteBatch.Begin();
            for (int i = 0; i < _names.Count; i++)
            {
                bool selected = i == _selected;
                // The stand-in SpriteBatch ignores the font, so none is loaded.
                ScreenManager.SpriteBatch.DrawString(null, (selected ? "> " : "  ") + _names[i],
                    position + new Vector2(0, i * 30), selected ? Color.Gold : Color.White);
            }
            ScreenManager.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
