// Replacement of the CodeStage helpers.
