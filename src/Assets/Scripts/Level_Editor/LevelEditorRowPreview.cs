/*
 * Displays one level row in the editor as a strip of seven block tiles, at positions -3 through 3,
 * and scores it. reset must run first: it builds or clears the tiles and stores the row meta,
 * starting HP and preview ID. updateDisplay then asks the factory to build the row's block metas,
 * paints each one into its tile and adds its hit points to rowScore. calculateMinMaxScore then
 * samples further builds to find the min/max range shown in the score label. The border,
 * clear-screen and insert-drag setters only toggle overlays and flags that describe where the row
 * sits in the level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorRowPreview: MonoBehaviour {
  public LevelEditorBlockPlace firstItem;
  ProceduralLevelFactory factory;
  public GameObject selectedObject;

  LevelRowMeta theRow;
  public Text clearScreen;
  public GameObject upperBorder;
  public GameObject rowAdvanceIcon;
  public Text rowNumberLabel;
  public Text rowScoreLabel;
  public bool isClearScreen;
  public bool isAtEnd;
  public bool isAtStart;
  public int previewID;
  int baseHP;
  int rowNumber;
  public int rowScore;
  public int minScore;
  public int maxScore;
  public GameObject lowerInsertDragDestination;
  public GameObject upperInsertDragDestination;

  List<LevelEditorBlockPlace> activeBlocks = new List<LevelEditorBlockPlace>();
  /// <summary>
  /// A value of 3 or below, including zero and negatives, gives gray; 4 gives yellow and 5 gives
  /// magenta. Any value above 5 leaves the color as it was.
  /// </summary>
  public void setRowStars(int stars) {
    if (stars <= 3) this.rowNumberLabel.color = Color.gray;
    if (stars == 4) this.rowNumberLabel.color = Color.yellow;
    if (stars == 5) this.rowNumberLabel.color = Color.magenta;
  }

  /// <summary>
  /// Clears everything a reused preview carries over: tiles, position flags, overlays, selection,
  /// row number, insert targets and score text. The number label is hidden because the row number
  /// is set to 0.
  /// </summary>
  public void reset(LevelRowMeta row, int startingHP, int previewNumber = 0) {
    this.generateGrid();
    this.baseHP = startingHP;
    this.previewID = previewNumber;
    this.theRow = row;
    this.isClearScreen = false;
    this.isAtEnd = false;
    this.isAtStart = false;
    if (this.clearScreen != null) this.clearScreen.gameObject.SetActive(false);
    if (this.upperBorder != null) this.upperBorder.SetActive(false);
    if (this.rowAdvanceIcon != null) this.rowAdvanceIcon.SetActive(false);
    // No preview matches -1 unless its own previewID is -1, so this normally hides the selection
    // marker.
    this.setSelected(-1);
    this.setRowNumber(0);
    this.enableInsertDrag(false, false);
    if (this.rowScoreLabel != null) this.rowScoreLabel.text = string.Empty;
  }


  /// <summary>
  /// The label reads min/current/max, for example "12/15/20". The values come from the last
  /// updateDisplay and calculateMinMaxScore.
  /// </summary>
  public void setRowScore() {
    if (this.rowScoreLabel != null) this.rowScoreLabel.text = this.minScore.ToString() +"/"+ this.rowScore.ToString() +"/"+ this.maxScore.ToString();
  }

  /// <summary>
  /// A zero or negative number hides the label, but its text is still set. The stored number also
  /// feeds the hit point calculation, so set it before updateDisplay for the scores to match.
  /// </summary>
  public void setRowNumber(int number) {
    this.rowNumber = number;
    this.rowNumberLabel.gameObject.SetActive(this.rowNumber > 0);
    this.rowNumberLabel.text = this.rowNumber.ToString();
  }

  /// <summary>
  /// Returns null until reset has assigned a row.
  /// </summary>
  public string levelSetID() {
    if (this.theRow == null) return null;
    return this.theRow.itemID;
  }

  /// <summary>
  /// Shows the selection marker only when this preview's ID equals the given number. Calling it on
  /// every preview with one number highlights just the matching ones.
  /// </summary>
  public void setSelected(int previewNumber) {
    if (this.selectedObject == null) return;
    this.selectedObject.SetActive(this.previewID == previewNumber);
  }

  public void setRowAdvance(bool isAdvancing) {
    this.rowAdvanceIcon.SetActive(isAdvancing);
  }

  /// <summary>
  /// Marks the row as a clear-screen row, brings its text to the front and treats the row as the
  /// top of the level through setUpperBorder. If no clearScreen label is assigned, the method does
  /// nothing and does not set the flag.
  /// </summary>
  public void setClearScreen(string clearText = "CLEAR SCREEN") {
    if (this.clearScreen == null) return;
    this.clearScreen.gameObject.SetActive(true);
    this.isClearScreen = true;
    this.clearScreen.text = clearText;
    this.clearScreen.transform.SetAsLastSibling();
    this.setUpperBorder();
  }

  /// <summary>
  /// Covers the tiles with the row's item ID text; hiding the text repaints the tiles through
  /// updateDisplay. Clear-screen rows and rows without meta are skipped, so clear-screen text is
  /// never overwritten here.
  /// </summary>
  public void showLevelId(bool doShow) {
    if (this.isClearScreen) return;
    if (this.theRow == null) return;
    if (doShow) {
      this.clearScreen.gameObject.SetActive(true);
      this.clearScreen.text = this.theRow.itemID;
      this.clearScreen.transform.SetAsLastSibling();
      this.resetAllTiles();
    } else {
      this.clearScreen.gameObject.SetActive(false);
      this.updateDisplay();
    }
  }

  /// <summary>
  /// Marks this row as the first one and enables only the lower insert drag target.
  /// </summary>
  public void setLowerBorder() {
    
    
    this.isAtStart = true;
    this.enableInsertDrag(false, true);
  }

  /// <summary>
  /// Marks the row as last, shows the upper border and enables only the upper insert drag target.
  /// The clear-screen label is moved to last sibling afterwards so it stays drawn above the border.
  /// </summary>
  public void setUpperBorder() {
    this.isAtEnd = true;
    if (this.upperBorder != null) {
      this.upperBorder.SetActive(true);
      this.upperBorder.transform.SetAsLastSibling();
    }
    this.enableInsertDrag(true, false);
    if (this.clearScreen != null) this.clearScreen.transform.SetAsLastSibling();
  }

  /// <summary>
  /// The grid is built only once; later calls just reset the existing tiles. After the first call
  /// activeBlocks holds seven tiles, with index 0 at position -3.
  /// </summary>
  void generateGrid() {
    //reset and generate
    if (this.activeBlocks.Count > 0) {
      this.resetAllTiles();
      return;
    }

    
    // Seven columns at x = -3..3. displayBlockMeta relies on this order when it maps positionIndex
    // to a list index.
    for (int i = -3; i <= 3; i++) {
      LevelEditorBlockPlace block = this.nextBlock();
      block.gameObject.SetActive(true);
      block.setPosition(i, 0);
      block.attachIconControllers();
      block.resetTile();
      this.activeBlocks.Add(block);
    }
  }

  void resetAllTiles() {
    
    for (int i = 0; i < this.activeBlocks.Count; i++) {
      LevelEditorBlockPlace block = this.activeBlocks[i];
      block.resetTile();
      // Preview tiles are display only, so editing is switched off after every reset.
      block.setCanBeEdited(false);
    }
  }

  /// <summary>
  /// Hides the template so it never shows as a tile itself. While pullFromPreviewPool is true,
  /// blocks come from the controller's shared pool under the template's parent; otherwise the
  /// template is cloned.
  /// </summary>
  LevelEditorBlockPlace nextBlock() {
    this.firstItem.gameObject.SetActive(false);
    
    if (this.pullFromPreviewPool) {
      return LevelEditorController.instance.nextPreviewBlock(this.firstItem.transform.parent);
    } else {
      GameObject go = Instantiate(this.firstItem.gameObject, this.firstItem.transform.parent, false);
      go.SetActive(true);

      LevelEditorBlockPlace block = go.GetComponent<LevelEditorBlockPlace>();
      return block;
    }
  }

  bool pullFromPreviewPool = true;

  /// <summary>
  /// positionIndex is shifted by 3 to index activeBlocks, so -3 maps to 0 and 3 maps to 6. The
  /// block's hit points are added to rowScore, which updateDisplay zeroes before the loop.
  /// </summary>
  void displayBlockMeta(BlockMeta theMeta) {
    int index = theMeta.positionIndex + 3;
    LevelEditorBlockPlace block = this.activeBlocks[index];
    block.setTile(theMeta);

    int hp = ProceduralLevelFactory.hitPointsForBlock(this.rowNumber, this.baseHP, theMeta.blockType, theRow);
    this.rowScore += hp;

  }

  /// <summary>
  /// Tiles are cleared first so blocks missing from the new build don't linger. The factory is
  /// fetched lazily from the controller. With no row set, the tiles stay blank and the scores are
  /// untouched.
  /// </summary>
  public void updateDisplay() {

    this.resetAllTiles();
    if (this.factory == null) this.factory = LevelEditorController.instance.factory;
    if (this.theRow == null) return;
    // The tiles show this single build; the min/max range below comes from separate builds of the
    // same row.
    List<BlockMeta> metas = this.factory.buildRowMeta(this.theRow, true);

    this.rowScore = 0;
    for (int i = 0; i < metas.Count; i++) {
      displayBlockMeta(metas[i]);
    }

    this.calculateMinMaxScore(10);

  }

  /// <summary>
  /// Builds the row `tries` times without displaying it and keeps the lowest and highest total hit
  /// points. With tries at 0, the label shows int.MaxValue and int.MinValue. Needs factory and
  /// theRow set, which updateDisplay ensures before calling it.
  /// </summary>
  public void calculateMinMaxScore(int tries) {
    this.minScore = int.MaxValue;
    this.maxScore = int.MinValue;

    for (int t = 0; t < tries; t++) {
      
      List<BlockMeta> metas = this.factory.buildRowMeta(this.theRow, true);

      int tryScore = 0;
      for (int i = 0; i < metas.Count; i++) {
        int hp = ProceduralLevelFactory.hitPointsForBlock(this.rowNumber, this.baseHP, metas[i].blockType, theRow);
        tryScore += hp;
      }

      if (tryScore < this.minScore) this.minScore = tryScore;
      if (tryScore > this.maxScore) this.maxScore = tryScore;
    }



    this.setRowScore();
  }

  /// <summary>
  /// Either target may be unassigned, in which case it is skipped.
  /// </summary>
  void enableInsertDrag(bool upper, bool lower) {
    if (this.upperInsertDragDestination != null) this.upperInsertDragDestination.SetActive(upper);
    if (this.lowerInsertDragDestination != null) this.lowerInsertDragDestination.SetActive(lower);
  }
}
