// Stand-in for the Unity engine: a plain replacement of the engine API the game scripts call.
