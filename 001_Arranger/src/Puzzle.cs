public enum FlyoutType { Login, CreateAccount, ForgotPassword, Gameplay, Input }

public enum PuzzleOptionType { none, rotate90 }

public enum TextureAnimationType { none, rotate, waveUpwards, scale, avatarAnimation, avatarBonePosition, shader_gaussianblur,
  shader_blur, shader_Water, moveX, swing, initialrotation, pivot, waveDownwards, scrollingBackground, clock, waveSwingDownwards, rain, anim, glare, blink,
  smilewhenhappy, softpingpong, shader_Refraction};

public enum LayerType { texture, avatar, shader_Water, particlesystem, border, anim };

/// <summary>
/// length is the count of real entries and must remain last so it can size arrays.
/// </summary>
public enum AchievementType
{
  PostOnMyWall,
  Puzzle1_anim_1_180,
  Puzzle2_anim_2_162,
  Puzzle3_anim_3_150,
  Puzzle10_anim_15_140,
  Puzzle15_anim_21_120,
  length
}

public enum InAppPurchaseType
{
  /// <summary>
  /// With no purchases defined, length is 0.
  /// </summary>
  length
}

public enum PicType
{
  Pictures
}

public enum SoundType { SFX, Music }
public enum SoundName { capture_flag, krock, select_no, select_yes, menu_cancel, menu_change_selection, menu_select }

/// <summary>
/// Layer animation codes of the puzzle content (the first field of a layer animation entry).
/// Each takes the value of the TextureAnimationType member that does the same thing; squat, with
/// no counterpart there, follows after them.
/// </summary>
public enum AnimationType
{
  rotate = (int)TextureAnimationType.rotate,
  float_sinusway = (int)TextureAnimationType.waveUpwards,
  scale = (int)TextureAnimationType.scale,
  entry = (int)TextureAnimationType.avatarAnimation,
  follow_bone = (int)TextureAnimationType.avatarBonePosition,
  gaussian_blur = (int)TextureAnimationType.shader_gaussianblur,
  distortion = (int)TextureAnimationType.shader_Water,
  jump = (int)TextureAnimationType.moveX,
  wiggle = (int)TextureAnimationType.swing,
  rotation = (int)TextureAnimationType.initialrotation,
  origin = (int)TextureAnimationType.pivot,
  float_out = (int)TextureAnimationType.waveDownwards,
  repeatXYRandomStartSpeed = (int)TextureAnimationType.scrollingBackground,
  rotate_clock = (int)TextureAnimationType.clock,
  float_out_rotate = (int)TextureAnimationType.waveSwingDownwards,
  freeFloat = (int)TextureAnimationType.rain,
  none_last = (int)TextureAnimationType.anim,
  disappear = (int)TextureAnimationType.glare,
  squirt = (int)TextureAnimationType.blink,
  jumbo = (int)TextureAnimationType.softpingpong,
  water_refraction = (int)TextureAnimationType.shader_Refraction,
  squat
}

/// <summary>
/// Index of a puzzle list in GameSettings.PuzzleLists; list 0 is the one the main menu shows.
/// </summary>
public enum PuzzleCategoryEnum { DigitalArt = 0, Xtra = 2 }

/// <summary>
/// russian is the index of the Russian translation credit in ProjectSettings.CreditedNames.
/// </summary>
public enum LanguageEnum { russian = 22 }
