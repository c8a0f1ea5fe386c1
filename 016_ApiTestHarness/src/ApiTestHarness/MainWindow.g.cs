namespace ApiTestHarness {
    
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((ApiTestHarness.MainWindow)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.OnWindowClose);
            return;
            case 2:
            this.SystemTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 3:
            this.ActivateSystemButton = ((System.Windows.Controls.Button)(target));
            this.ActivateSystemButton.Click += new System.Windows.RoutedEventHandler(this.activateSystemButton_Click);
            return;
            case 4:
            this.DeactivateSystemButton = ((System.Windows.Controls.Button)(target));
            this.DeactivateSystemButton.Click += new System.Windows.RoutedEventHandler(this.deactivateSystemButton_Click);
            return;
            case 5:
            this.SystemResetButton = ((System.Windows.Controls.Button)(target));
            this.SystemResetButton.Click += new System.Windows.RoutedEventHandler(this.resetSystemButton_Click);
            return;
            case 6:
            this.GetFWVersionButton = ((System.Windows.Controls.Button)(target));
            this.GetFWVersionButton.Click += new System.Windows.RoutedEventHandler(this.getVersionButton_Click);
            return;
            case 7:
            this.versionLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 8:
            this.simSystemAllCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.simSystemAllCheckBox.Checked += new System.Windows.RoutedEventHandler(this.SimSystemAllCheckBox_OnCheckedUnchecked);
            this.simSystemAllCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.SimSystemAllCheckBox_OnCheckedUnchecked);
            return;
            case 9:
            this.simDrawerCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 10:
            this.simPowerManagerCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 11:
            this.simBottleManagerCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 12:
            this.simFanControlCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 13:
            this.simBottleReaderCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 14:
            this.simCardReaderCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 15:
            this.SystemMethodsGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 16:
            this.initializeButton = ((System.Windows.Controls.Button)(target));
            this.initializeButton.Click += new System.Windows.RoutedEventHandler(this.initializeButton_Click);
            return;
            case 17:
            this.startButton = ((System.Windows.Controls.Button)(target));
            this.startButton.Click += new System.Windows.RoutedEventHandler(this.startButton_Click);
            return;
            case 18:
            this.stopButton = ((System.Windows.Controls.Button)(target));
            this.stopButton.Click += new System.Windows.RoutedEventHandler(this.stopButton_Click);
            return;
            case 19:
            this.exitButton = ((System.Windows.Controls.Button)(target));
            this.exitButton.Click += new System.Windows.RoutedEventHandler(this.exitButton_Click);
            return;
            case 20:
            this.resetCameraButton = ((System.Windows.Controls.Button)(target));
            this.resetCameraButton.Click += new System.Windows.RoutedEventHandler(this.resetCameraButton_Click);
            return;
            case 21:
            this.simAnalyzerAllCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.simAnalyzerAllCheckBox.Checked += new System.Windows.RoutedEventHandler(this.SimAnalyzerAllCheckBox_OnCheckedUnchecked);
            this.simAnalyzerAllCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.SimAnalyzerAllCheckBox_OnCheckedUnchecked);
            return;
            case 22:
            this.simCamCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 23:
            this.simLightEngineCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 24:
            this.simFilterWheelCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 25:
            this.simXyCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 26:
            this.simZCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 27:
            this.simDichroicCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 28:
            this.simSensorCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 29:
            this.simClampCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 30:
            this.simOpmBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 31:
            this.loadButton = ((System.Windows.Controls.Button)(target));
            this.loadButton.Click += new System.Windows.RoutedEventHandler(this.loadButton_Click);
            return;
            case 32:
            this.unloadButton = ((System.Windows.Controls.Button)(target));
            this.unloadButton.Click += new System.Windows.RoutedEventHandler(this.unloadButton_Click);
            return;
            case 33:
            this.readCardBarcodeCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 34:
            this.cardBarcodeLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 35:
            this.functionalStateCheckButton = ((System.Windows.Controls.Button)(target));
            this.functionalStateCheckButton.Click += new System.Windows.RoutedEventHandler(this.functionalStateCheckButton_Click);
            return;
            case 36:
            this.doorStateButton = ((System.Windows.Controls.Button)(target));
            this.doorStateButton.Click += new System.Windows.RoutedEventHandler(this.doorStateButton_Click);
            return;
            case 37:
            this.doorStateLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 38:
            this.EStopButton = ((System.Windows.Controls.Button)(target));
            this.EStopButton.Click += new System.Windows.RoutedEventHandler(this.EmergencyStopClickButtonClick);
            return;
            case 39:
            this.overrideButton = ((System.Windows.Controls.Button)(target));
            this.overrideButton.Click += new System.Windows.RoutedEventHandler(this.overrideButton_Click);
            return;
            case 40:
            this.EnableGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 41:
            this.StageXEnableCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.StageXEnableCheckBox.Click += new System.Windows.RoutedEventHandler(this.StageXEnableCheckBox_OnClick);
            return;
            case 42:
            this.StageYEnableCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.StageYEnableCheckBox.Click += new System.Windows.RoutedEventHandler(this.StageYEnableCheckBox_OnClick);
            return;
            case 43:
            this.Magnet1EnableCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.Magnet1EnableCheckBox.Click += new System.Windows.RoutedEventHandler(this.Magnet1EnableCheckBox_OnClick);
            return;
            case 44:
            this.Magnet2EnableCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.Magnet2EnableCheckBox.Click += new System.Windows.RoutedEventHandler(this.Magnet2EnableCheckBox_OnClick);
            return;
            case 45:
            this.BufferEnableCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.BufferEnableCheckBox.Click += new System.Windows.RoutedEventHandler(this.BufferEnableCheckBox_OnClick);
            return;
            case 46:
            this.ImmobilizeEnableCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.ImmobilizeEnableCheckBox.Click += new System.Windows.RoutedEventHandler(this.ImmobilizeEnableCheckBox_OnClick);
            return;
            case 47:
            this.FilterWheelEnableCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.FilterWheelEnableCheckBox.Click += new System.Windows.RoutedEventHandler(this.FilterWheelEnableCheckBox_OnClick);
            return;
            case 48:
            this.DichroicEnableCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.DichroicEnableCheckBox.Click += new System.Windows.RoutedEventHandler(this.DichroicEnableCheckBox_OnClick);
            return;
            case 49:
            this.powerTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 50:
            this.enableAllPowerButton = ((System.Windows.Controls.Button)(target));
            this.enableAllPowerButton.Click += new System.Windows.RoutedEventHandler(this.enablePowerButton_Click);
            return;
            case 51:
            this.disableAllPowerButton = ((System.Windows.Controls.Button)(target));
            this.disableAllPowerButton.Click += new System.Windows.RoutedEventHandler(this.disablePowerButton_Click);
            return;
            case 52:
            this.Barcode1CheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.Barcode1CheckBox.Click += new System.Windows.RoutedEventHandler(this.Barcode1CheckBox_OnClick);
            return;
            case 53:
            this.Barcode2CheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.Barcode2CheckBox.Click += new System.Windows.RoutedEventHandler(this.Barcode2CheckBox_OnClick);
            return;
            case 54:
            this.ClampCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.ClampCheckBox.Click += new System.Windows.RoutedEventHandler(this.ClampCheckBox_OnClick);
            return;
            case 55:
            this.CameraCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.CameraCheckBox.Click += new System.Windows.RoutedEventHandler(this.CameraCheckBox_OnClick);
            return;
            case 56:
            this.DichroicCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.DichroicCheckBox.Click += new System.Windows.RoutedEventHandler(this.DichroicCheckBox_OnClick);
            return;
            case 57:
            this.IlluminationCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.IlluminationCheckBox.Click += new System.Windows.RoutedEventHandler(this.IlluminationCheckBox_OnClick);
            return;
            case 58:
            this.XYMotorsCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.XYMotorsCheckBox.Click += new System.Windows.RoutedEventHandler(this.XYMotorsCheckBox_OnClick);
            return;
            case 59:
            this.NPointControllerCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.NPointControllerCheckBox.Click += new System.Windows.RoutedEventHandler(this.NPointControllerCheckBox_OnClick);
            return;
            case 60:
            this.BufferPumpCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.BufferPumpCheckBox.Click += new System.Windows.RoutedEventHandler(this.BufferPumpCheckBox_OnClick);
            return;
            case 61:
            this.CardManifoldCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.CardManifoldCheckBox.Click += new System.Windows.RoutedEventHandler(this.CardManifoldCheckBox_OnClick);
            return;
            case 62:
            this.Heater1CheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.Heater1CheckBox.Click += new System.Windows.RoutedEventHandler(this.Heater1CheckBox_OnClick);
            return;
            case 63:
            this.Heater2CheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.Heater2CheckBox.Click += new System.Windows.RoutedEventHandler(this.Heater2CheckBox_OnClick);
            return;
            case 64:
            this.ImmobilizePumpCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.ImmobilizePumpCheckBox.Click += new System.Windows.RoutedEventHandler(this.ImmobilizePumpCheckBox_OnClick);
            return;
            case 65:
            this.PumpManifoldCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.PumpManifoldCheckBox.Click += new System.Windows.RoutedEventHandler(this.PumpManifoldCheckBox_OnClick);
            return;
            case 66:
            this.PressurePumpCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.PressurePumpCheckBox.Click += new System.Windows.RoutedEventHandler(this.PressurePumpCheckBox_OnClick);
            return;
            case 67:
            this.VacuumPumpCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.VacuumPumpCheckBox.Click += new System.Windows.RoutedEventHandler(this.VacuumPumpCheckBox_OnClick);
            return;
            case 68:
            this.LogoCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.LogoCheckBox.Click += new System.Windows.RoutedEventHandler(this.LogoCheckBox_OnClick);
            return;
            case 69:
            this.analyzerTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 70:
            this.minMaxAutofocusGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 71:
            this.afMinTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 72:
            this.afMaxTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 73:
            this.minMaxAutofocusButton = ((System.Windows.Controls.Button)(target));
            this.minMaxAutofocusButton.Click += new System.Windows.RoutedEventHandler(this.minMaxAutofocusButton_Click);
            return;
            case 74:
            this.rangeAutofocusGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 75:
            this.afRangeTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 76:
            this.rangeAutofocusButton = ((System.Windows.Controls.Button)(target));
            this.rangeAutofocusButton.Click += new System.Windows.RoutedEventHandler(this.rangeAutofocusButton_Click);
            return;
            case 77:
            this.imagingGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 78:
            this.nextXTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 79:
            this.nextYTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 80:
            this.nextZTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 81:
            this.acquireButton = ((System.Windows.Controls.Button)(target));
            this.acquireButton.Click += new System.Windows.RoutedEventHandler(this.acquireButton_Click);
            return;
            case 82:
            this.moveCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 83:
            this.AcquiredImage1 = ((System.Windows.Controls.Image)(target));
            return;
            case 84:
            this.AcquiredImage2 = ((System.Windows.Controls.Image)(target));
            return;
            case 85:
            this.AcquiredImage3 = ((System.Windows.Controls.Image)(target));
            return;
            case 86:
            this.AcquiredImage4 = ((System.Windows.Controls.Image)(target));
            return;
            case 87:
            this.AcquiredImageBlueLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 88:
            this.AcquiredImageYellowLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 89:
            this.AcquiredImageGreenLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 90:
            this.AcquiredImageRedLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 91:
            this.SaveImagesButton = ((System.Windows.Controls.Button)(target));
            this.SaveImagesButton.Click += new System.Windows.RoutedEventHandler(this.SaveImages_Click);
            return;
            case 92:
            this.cameraTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 93:
            this.CameraParametersGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 94:
            this.cameraBinningCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 95:
            this.CameraTestGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 96:
            this.AcquisitionIterationSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 97:
            this.Exposure1X1TextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 98:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.StartAcquisitionIterations_Click);
            return;
            case 99:
            this.AutofocusIterationSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 100:
            this.Exposure4X4TextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 101:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.StartAutofocusIterations_Click);
            return;
            case 102:
            this.afBinningCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 103:
            this.afLedColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 104:
            this.afExColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 105:
            this.afEmColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 106:
            this.afScoringMethodCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 107:
            this.afExposureSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 108:
            this.afZStepSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 109:
            this.afLedIntensitySpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 110:
            this.ch1LedColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 111:
            this.ch1ExColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 112:
            this.ch1EmColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 113:
            this.ch1ExposureSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 114:
            this.ch1ZOffsetSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 115:
            this.ch1LedIntensitySpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 116:
            this.ch2LedColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 117:
            this.ch2ExColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 118:
            this.ch2EmColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 119:
            this.ch2ExposureSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 120:
            this.ch2ZOffsetSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 121:
            this.ch2LedIntensitySpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 122:
            this.ch3LedColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 123:
            this.ch3ExColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 124:
            this.ch3EmColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 125:
            this.ch3ExposureSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 126:
            this.ch3ZOffsetSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 127:
            this.ch3LedIntensitySpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 128:
            this.ch3ExposureSpinner1 = ((System.Windows.Controls.TabItem)(target));
            return;
            case 129:
            this.ch4LedColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 130:
            this.ch4ExColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 131:
            this.ch4EmColorCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 132:
            this.ch4ExposureSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 133:
            this.ch4ZOffsetSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 134:
            this.ch4LedIntensitySpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 135:
            this.CameraDataGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 136:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.GetCameraTemperatureButton_Click);
            return;
            case 137:
            this.CameraTemperatureLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 138:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.UpdateChannelParameters_Click);
            return;
            case 139:
            this.xyzTableTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 140:
            this.safePositionButton = ((System.Windows.Controls.Button)(target));
            this.safePositionButton.Click += new System.Windows.RoutedEventHandler(this.safePositionButton_Click);
            return;
            case 141:
            this.initializeStageButton = ((System.Windows.Controls.Button)(target));
            this.initializeStageButton.Click += new System.Windows.RoutedEventHandler(this.initializeStageButton_Click);
            return;
            case 142:
            this.xEnableButton = ((System.Windows.Controls.Button)(target));
            this.xEnableButton.Click += new System.Windows.RoutedEventHandler(this.xEnableButton_Click);
            return;
            case 143:
            this.xIsEnabledButton = ((System.Windows.Controls.Button)(target));
            this.xIsEnabledButton.Click += new System.Windows.RoutedEventHandler(this.xIsEnabledButton_Click);
            return;
            case 144:
            this.xStartMoveToButton = ((System.Windows.Controls.Button)(target));
            this.xStartMoveToButton.Click += new System.Windows.RoutedEventHandler(this.xStartMoveToButton_Click);
            return;
            case 145:
            this.xMoveWaitButton = ((System.Windows.Controls.Button)(target));
            this.xMoveWaitButton.Click += new System.Windows.RoutedEventHandler(this.xMoveWaitButton_Click);
            return;
            case 146:
            this.xMoveToButton = ((System.Windows.Controls.Button)(target));
            this.xMoveToButton.Click += new System.Windows.RoutedEventHandler(this.xMoveToButton_Click);
            return;
            case 147:
            this.xWhereButton = ((System.Windows.Controls.Button)(target));
            this.xWhereButton.Click += new System.Windows.RoutedEventHandler(this.xWhereButton_Click);
            return;
            case 148:
            this.xWhereNowButton = ((System.Windows.Controls.Button)(target));
            this.xWhereNowButton.Click += new System.Windows.RoutedEventHandler(this.xWhereNowButton_Click);
            return;
            case 149:
            this.xPositionTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 150:
            this.xWhereTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 151:
            this.xWhereNowTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 152:
            this.xIsEnabledTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 153:
            this.xLimitsButton = ((System.Windows.Controls.Button)(target));
            this.xLimitsButton.Click += new System.Windows.RoutedEventHandler(this.xLimitsButton_Click);
            return;
            case 154:
            this.xNegLimitTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 155:
            this.xPosLimitTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 156:
            this.xHomeButton = ((System.Windows.Controls.Button)(target));
            this.xHomeButton.Click += new System.Windows.RoutedEventHandler(this.xHomeButton_Click);
            return;
            case 157:
            this.yEnableButton = ((System.Windows.Controls.Button)(target));
            this.yEnableButton.Click += new System.Windows.RoutedEventHandler(this.yEnableButton_Click);
            return;
            case 158:
            this.yIsEnabledButton = ((System.Windows.Controls.Button)(target));
            this.yIsEnabledButton.Click += new System.Windows.RoutedEventHandler(this.yIsEnabledButton_Click);
            return;
            case 159:
            this.yStartMoveToButton = ((System.Windows.Controls.Button)(target));
            this.yStartMoveToButton.Click += new System.Windows.RoutedEventHandler(this.yStartMoveToButton_Click);
            return;
            case 160:
            this.yMoveWaitButton = ((System.Windows.Controls.Button)(target));
            this.yMoveWaitButton.Click += new System.Windows.RoutedEventHandler(this.yMoveWaitButton_Click);
            return;
            case 161:
            this.yMoveToButton = ((System.Windows.Controls.Button)(target));
            this.yMoveToButton.Click += new System.Windows.RoutedEventHandler(this.yMoveToButton_Click);
            return;
            case 162:
            this.yWhereButton = ((System.Windows.Controls.Button)(target));
            this.yWhereButton.Click += new System.Windows.RoutedEventHandler(this.yWhereButton_Click);
            return;
            case 163:
            this.yWhereNowButton = ((System.Windows.Controls.Button)(target));
            this.yWhereNowButton.Click += new System.Windows.RoutedEventHandler(this.yWhereNowButton_Click);
            return;
            case 164:
            this.yPositionTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 165:
            this.yWhereTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 166:
            this.yWhereNowTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 167:
            this.yIsEnabledTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 168:
            this.yLimitsButton = ((System.Windows.Controls.Button)(target));
            this.yLimitsButton.Click += new System.Windows.RoutedEventHandler(this.yLimitsButton_Click);
            return;
            case 169:
            this.yNegLimitTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 170:
            this.yPosLimitTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 171:
            this.yHomeButton = ((System.Windows.Controls.Button)(target));
            this.yHomeButton.Click += new System.Windows.RoutedEventHandler(this.yHomeButton_Click);
            return;
            case 172:
            this.zEnableButton = ((System.Windows.Controls.Button)(target));
            this.zEnableButton.Click += new System.Windows.RoutedEventHandler(this.zEnableButton_Click);
            return;
            case 173:
            this.zIsEnabledButton = ((System.Windows.Controls.Button)(target));
            this.zIsEnabledButton.Click += new System.Windows.RoutedEventHandler(this.zIsEnabledButton_Click);
            return;
            case 174:
            this.zStartMoveTo = ((System.Windows.Controls.Button)(target));
            this.zStartMoveTo.Click += new System.Windows.RoutedEventHandler(this.zStartMoveToButton_Click);
            return;
            case 175:
            this.zMoveWait = ((System.Windows.Controls.Button)(target));
            this.zMoveWait.Click += new System.Windows.RoutedEventHandler(this.zMoveWaitButton_Click);
            return;
            case 176:
            this.zMoveToButton = ((System.Windows.Controls.Button)(target));
            this.zMoveToButton.Click += new System.Windows.RoutedEventHandler(this.zMoveToButton_Click);
            return;
            case 177:
            this.zWhereButton = ((System.Windows.Controls.Button)(target));
            this.zWhereButton.Click += new System.Windows.RoutedEventHandler(this.zWhereButton_Click);
            return;
            case 178:
            this.zWhereNowButton = ((System.Windows.Controls.Button)(target));
            this.zWhereNowButton.Click += new System.Windows.RoutedEventHandler(this.zWhereNowButton_Click);
            return;
            case 179:
            this.zPositionTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 180:
            this.zWhereTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 181:
            this.zWhereNowTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 182:
            this.zIsEnabledTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 183:
            this.zLimitsButton = ((System.Windows.Controls.Button)(target));
            this.zLimitsButton.Click += new System.Windows.RoutedEventHandler(this.zLimitsButton_Click);
            return;
            case 184:
            this.zNegLimitTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 185:
            this.zPosLimitTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 186:
            this.zHomeButton = ((System.Windows.Controls.Button)(target));
            this.zHomeButton.Click += new System.Windows.RoutedEventHandler(this.zHomeButton_Click);
            return;
            case 187:
            this.XAxisTestGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 188:
            this.XAxisIterationSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 189:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.StartXAxisTravelTest_Click);
            return;
            case 190:
            this.YAxisTestGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 191:
            this.YAxisIterationSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 192:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.StartYAxisTravelTest_Click);
            return;
            case 193:
            this.ZAxisTestGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 194:
            this.ZAxisIterationSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 195:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.StartZAxisTravelTest_Click);
            return;
            case 196:
            this.lightEngineTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 197:
            this.FilterColorComboBox = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 198:
            this.SetColor = ((System.Windows.Controls.Button)(target));
            this.SetColor.Click += new System.Windows.RoutedEventHandler(this.SetColor_Click);
            return;
            case 199:
            this.GetColor = ((System.Windows.Controls.Button)(target));
            this.GetColor.Click += new System.Windows.RoutedEventHandler(this.GetColor_Click);
            return;
            case 200:
            this.FwIterationSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 201:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.StartFwUnitTest_Click);
            return;
            case 202:
            this.LEDIterationSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 203:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.StartLedUnitTest_Click);
            return;
            case 204:
            this.LEDTrackingLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 205:
            this.StartTrackingButton = ((System.Windows.Controls.Button)(target));
            this.StartTrackingButton.Click += new System.Windows.RoutedEventHandler(this.StartTrackingButton_Click);
            return;
            case 206:
            this.StopTrackingButton = ((System.Windows.Controls.Button)(target));
            this.StopTrackingButton.Click += new System.Windows.RoutedEventHandler(this.StopTrackingButton_Click);
            return;
            case 207:
            this.GetTrackingButton = ((System.Windows.Controls.Button)(target));
            this.GetTrackingButton.Click += new System.Windows.RoutedEventHandler(this.GetTrackingButton_Click);
            return;
            case 208:
            this.ResetTrackingButton = ((System.Windows.Controls.Button)(target));
            this.ResetTrackingButton.Click += new System.Windows.RoutedEventHandler(this.ResetTrackingButton_Click);
            return;
            case 209:
            this.TrackingDataLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 210:
            this.TrackingDataUnitLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 211:
            this.RedRadioButton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 212:
            this.GreenRadioButton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 213:
            this.BlueRadioButton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 214:
            this.LEDsOffRadioButton = ((System.Windows.Controls.RadioButton)(target));
            this.LEDsOffRadioButton.Checked += new System.Windows.RoutedEventHandler(this.LEDsOffRadioButton_OnChecked);
            return;
            case 215:
            this.BlueLedEnableRadioButton = ((System.Windows.Controls.RadioButton)(target));
            this.BlueLedEnableRadioButton.Checked += new System.Windows.RoutedEventHandler(this.BlueLedEnableRadioButton_Checked);
            return;
            case 216:
            this.RedLedEnableRadioButton = ((System.Windows.Controls.RadioButton)(target));
            this.RedLedEnableRadioButton.Checked += new System.Windows.RoutedEventHandler(this.RedLedEnableRadioButton_Checked);
            return;
            case 217:
            this.GreenLedEnableRadioButton = ((System.Windows.Controls.RadioButton)(target));
            this.GreenLedEnableRadioButton.Checked += new System.Windows.RoutedEventHandler(this.GreenLedEnableRadioButton_Checked);
            return;
            case 218:
            this.clampTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 219:
            this.clampStatusLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 220:
            this.getClampStatusButton = ((System.Windows.Controls.Button)(target));
            this.getClampStatusButton.Click += new System.Windows.RoutedEventHandler(this.getClampStatus_Click);
            return;
            case 221:
            this.openClampButton = ((System.Windows.Controls.Button)(target));
            this.openClampButton.Click += new System.Windows.RoutedEventHandler(this.openClampButton_Click);
            return;
            case 222:
            this.closeClampButton = ((System.Windows.Controls.Button)(target));
            this.closeClampButton.Click += new System.Windows.RoutedEventHandler(this.closeClampButton_Click);
            return;
            case 223:
            this.openClampWithMoveButton = ((System.Windows.Controls.Button)(target));
            this.openClampWithMoveButton.Click += new System.Windows.RoutedEventHandler(this.openClampWithMoveButton_Click);
            return;
            case 224:
            this.dichroicTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 225:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.homeDichroicButton_Click);
            return;
            case 226:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.position1DichroicButton_Click);
            return;
            case 227:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.position2DichroicButton_Click);
            return;
            case 228:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.position3DichroicButton_Click);
            return;
            case 229:
            this.DichroicIterationSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 230:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.StartDichroicUnitTest_Click);
            return;
            case 231:
            this.sensorsTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 232:
            this.GetStageDoorStatus = ((System.Windows.Controls.Button)(target));
            this.GetStageDoorStatus.Click += new System.Windows.RoutedEventHandler(this.GetStageDoorStatus_Click);
            return;
            case 233:
            this.GetNestInParkStatus = ((System.Windows.Controls.Button)(target));
            this.GetNestInParkStatus.Click += new System.Windows.RoutedEventHandler(this.GetNestInParkPosition_Click);
            return;
            case 234:
            this.DrawerToClampStatus = ((System.Windows.Controls.Button)(target));
            this.DrawerToClampStatus.Click += new System.Windows.RoutedEventHandler(this.GetDrawerToClampStatus_Click);
            return;
            case 235:
            this.ReadJamSensor = ((System.Windows.Controls.Button)(target));
            this.ReadJamSensor.Click += new System.Windows.RoutedEventHandler(this.JamSensorRead_Click);
            return;
            case 236:
            this.TareJamSensor = ((System.Windows.Controls.Button)(target));
            this.TareJamSensor.Click += new System.Windows.RoutedEventHandler(this.JamSensorTare_Click);
            return;
            case 237:
            this.NestInParkStatusLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 238:
            this.DrawerToClampStatusLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 239:
            this.StageDoorStatusLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 240:
            this.JamSensorStatusLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 241:
            this.BottleComboBox = ((System.Windows.Controls.ComboBox)(target));
            this.BottleComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.BottleComboBox_SelectionChanged);
            return;
            case 242:
            this.GetBottleLowStatus = ((System.Windows.Controls.Button)(target));
            this.GetBottleLowStatus.Click += new System.Windows.RoutedEventHandler(this.GetBottleLowStatus_Click);
            return;
            case 243:
            this.GetBottlePresentStatus = ((System.Windows.Controls.Button)(target));
            this.GetBottlePresentStatus.Click += new System.Windows.RoutedEventHandler(this.GetBottlePresentStatus_Click);
            return;
            case 244:
            this.BottleLowStatusLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 245:
            this.BottlePresentStatusLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 246:
            this.GetWasteBottleFullStatus = ((System.Windows.Controls.Button)(target));
            this.GetWasteBottleFullStatus.Click += new System.Windows.RoutedEventHandler(this.GetWasteBottleFullStatus_Click);
            return;
            case 247:
            this.WasteBottleFullStatusLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 248:
            this.fluidicsTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 249:
            this.ValvesCreateCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 250:
            this.ValvesAllCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.ValvesAllCheckBox.Checked += new System.Windows.RoutedEventHandler(this.ValvesAllCheckBox_CheckedUnchecked);
            this.ValvesAllCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.ValvesAllCheckBox_CheckedUnchecked);
            return;
            case 251:
            this.Valves1CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 252:
            this.Valves2CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 253:
            this.Valves3CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 254:
            this.Valves4CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 255:
            this.Valves5CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 256:
            this.Valves6CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 257:
            this.Valves7CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 258:
            this.Valves8CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 259:
            this.Valves9CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 260:
            this.Valves10CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 261:
            this.Valves11CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 262:
            this.Valves12CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 263:
            this.Valves13CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 264:
            this.Valves14CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 265:
            this.Valves15CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 266:
            this.Valves16CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 267:
            this.Valves17CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 268:
            this.Valves18CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 269:
            this.Valves19CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 270:
            this.Valves20CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 271:
            this.Valves21CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 272:
            this.Valves22CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 273:
            this.Valves23CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 274:
            this.Valves24CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 275:
            this.Valves25CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 276:
            this.Valves26CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 277:
            this.Valves27CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 278:
            this.Valves28CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 279:
            this.Valves29CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 280:
            this.Valves30CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 281:
            this.Valves31CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 282:
            this.Valves32CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 283:
            this.Valves33CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 284:
            this.Valves34CheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 285:
            this.SetValves = ((System.Windows.Controls.Button)(target));
            this.SetValves.Click += new System.Windows.RoutedEventHandler(this.SetValves_Click);
            return;
            case 286:
            this.GetValves = ((System.Windows.Controls.Button)(target));
            this.GetValves.Click += new System.Windows.RoutedEventHandler(this.GetValves_Click);
            return;
            case 287:
            this.ActiveValvesTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 288:
            this.InactiveValvesTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 289:
            this.BufferPumpCreateCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 290:
            this.BufferPumpCreateButton = ((System.Windows.Controls.Button)(target));
            this.BufferPumpCreateButton.Click += new System.Windows.RoutedEventHandler(this.BufferPumpCreateButton_Click);
            return;
            case 291:
            this.BufferPumpDeleteButton = ((System.Windows.Controls.Button)(target));
            this.BufferPumpDeleteButton.Click += new System.Windows.RoutedEventHandler(this.BufferPumpDeleteButton_Click);
            return;
            case 292:
            this.BufferPumpInitButton = ((System.Windows.Controls.Button)(target));
            this.BufferPumpInitButton.Click += new System.Windows.RoutedEventHandler(this.BufferPumpInitButton_Click);
            return;
            case 293:
            this.BufferPumpDispenseCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 294:
            this.BufferPumpWaitCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 295:
            this.BufferPumpVelocityTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 296:
            this.BufferPumpVolumeTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 297:
            this.BufferPumpDelaySpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 298:
            this.BufferPumpStateButton = ((System.Windows.Controls.Button)(target));
            this.BufferPumpStateButton.Click += new System.Windows.RoutedEventHandler(this.BufferPumpStateButton_Click);
            return;
            case 299:
            this.BufferPumpStateLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 300:
            this.BufferPumpWaitButton = ((System.Windows.Controls.Button)(target));
            this.BufferPumpWaitButton.Click += new System.Windows.RoutedEventHandler(this.BufferPumpWaitButton_Click);
            return;
            case 301:
            this.BufferPumpGoButton = ((System.Windows.Controls.Button)(target));
            this.BufferPumpGoButton.Click += new System.Windows.RoutedEventHandler(this.BufferPumpGoButton_Click);
            return;
            case 302:
            this.BufferPumpWhereNowButton = ((System.Windows.Controls.Button)(target));
            this.BufferPumpWhereNowButton.Click += new System.Windows.RoutedEventHandler(this.BufferPumpWhereNowButton_Click);
            return;
            case 303:
            this.BufferPumpWhereNowLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 304:
            this.BufferPumpInfoButton = ((System.Windows.Controls.Button)(target));
            this.BufferPumpInfoButton.Click += new System.Windows.RoutedEventHandler(this.BufferPumpInfoButton_Click);
            return;
            case 305:
            this.BufferPsiLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 306:
            this.BufferTempCLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 307:
            this.ImmobilizePumpCreateCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 308:
            this.ImmobilizePumpCreateButton = ((System.Windows.Controls.Button)(target));
            this.ImmobilizePumpCreateButton.Click += new System.Windows.RoutedEventHandler(this.ImmobilizePumpCreateButton_Click);
            return;
            case 309:
            this.ImmobilizePumpDeleteButton = ((System.Windows.Controls.Button)(target));
            this.ImmobilizePumpDeleteButton.Click += new System.Windows.RoutedEventHandler(this.ImmobilizePumpDeleteButton_Click);
            return;
            case 310:
            this.ImmobilizePumpInitButton = ((System.Windows.Controls.Button)(target));
            this.ImmobilizePumpInitButton.Click += new System.Windows.RoutedEventHandler(this.ImmobilizePumpInitButton_Click);
            return;
            case 311:
            this.ImmobilizePumpDispenseCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 312:
            this.ImmobilizePumpWaitCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 313:
            this.ImmobilizePumpVelocityTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 314:
            this.ImmobilizePumpVolumeTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 315:
            this.ImmobilizePumpDelaySpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 316:
            this.ImmobilizePumpStateButton = ((System.Windows.Controls.Button)(target));
            this.ImmobilizePumpStateButton.Click += new System.Windows.RoutedEventHandler(this.ImmobilizePumpStateButton_Click);
            return;
            case 317:
            this.ImmobilizePumpStateLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 318:
            this.ImmobilizePumpWaitButton = ((System.Windows.Controls.Button)(target));
            this.ImmobilizePumpWaitButton.Click += new System.Windows.RoutedEventHandler(this.ImmobilizePumpWaitButton_Click);
            return;
            case 319:
            this.ImmobilizePumpGoButton = ((System.Windows.Controls.Button)(target));
            this.ImmobilizePumpGoButton.Click += new System.Windows.RoutedEventHandler(this.ImmobilizePumpGoButton_Click);
            return;
            case 320:
            this.ImmobilizePumpWhereNowButton = ((System.Windows.Controls.Button)(target));
            this.ImmobilizePumpWhereNowButton.Click += new System.Windows.RoutedEventHandler(this.ImmobilizePumpWhereNowButton_Click);
            return;
            case 321:
            this.ImmobilizePumpWhereNowLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 322:
            this.ImmobilizePumpInfoButton = ((System.Windows.Controls.Button)(target));
            this.ImmobilizePumpInfoButton.Click += new System.Windows.RoutedEventHandler(this.ImmobilizePumpInfoButton_Click);
            return;
            case 323:
            this.ImmobilizePsiLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 324:
            this.ImmobilizeTempCLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 325:
            this.heaterTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 326:
            this.Heater1CreateButton = ((System.Windows.Controls.Button)(target));
            this.Heater1CreateButton.Click += new System.Windows.RoutedEventHandler(this.Heater1CreateButton_Click);
            return;
            case 327:
            this.Heater1DeleteButton = ((System.Windows.Controls.Button)(target));
            this.Heater1DeleteButton.Click += new System.Windows.RoutedEventHandler(this.Heater1DeleteButton_Click);
            return;
            case 328:
            this.Heater1CreateCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 329:
            this.Heater1InitButton = ((System.Windows.Controls.Button)(target));
            this.Heater1InitButton.Click += new System.Windows.RoutedEventHandler(this.Heater1InitButton_Click);
            return;
            case 330:
            this.Heater1CloseButton = ((System.Windows.Controls.Button)(target));
            this.Heater1CloseButton.Click += new System.Windows.RoutedEventHandler(this.Heater1CloseButton_Click);
            return;
            case 331:
            this.Heater1SetTempSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 332:
            this.Heater1SetTempButton = ((System.Windows.Controls.Button)(target));
            this.Heater1SetTempButton.Click += new System.Windows.RoutedEventHandler(this.Heater1SetTempButton_Click);
            return;
            case 333:
            this.Heater1GetTempButton = ((System.Windows.Controls.Button)(target));
            this.Heater1GetTempButton.Click += new System.Windows.RoutedEventHandler(this.Heater1GetTempButton_Click);
            return;
            case 334:
            this.Heater1CheckTempButton = ((System.Windows.Controls.Button)(target));
            this.Heater1CheckTempButton.Click += new System.Windows.RoutedEventHandler(this.Heater1CheckTempButton_Click);
            return;
            case 335:
            this.Heater1CheckTempSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 336:
            this.Heater2CreateButton = ((System.Windows.Controls.Button)(target));
            this.Heater2CreateButton.Click += new System.Windows.RoutedEventHandler(this.Heater2CreateButton_Click);
            return;
            case 337:
            this.Heater2DeleteButton = ((System.Windows.Controls.Button)(target));
            this.Heater2DeleteButton.Click += new System.Windows.RoutedEventHandler(this.Heater2DeleteButton_Click);
            return;
            case 338:
            this.Heater2CreateCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 339:
            this.Heater2InitButton = ((System.Windows.Controls.Button)(target));
            this.Heater2InitButton.Click += new System.Windows.RoutedEventHandler(this.Heater2InitButton_Click);
            return;
            case 340:
            this.Heater2CloseButton = ((System.Windows.Controls.Button)(target));
            this.Heater2CloseButton.Click += new System.Windows.RoutedEventHandler(this.Heater2CloseButton_Click);
            return;
            case 341:
            this.Heater2SetTempSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 342:
            this.Heater2SetTempButton = ((System.Windows.Controls.Button)(target));
            this.Heater2SetTempButton.Click += new System.Windows.RoutedEventHandler(this.Heater2SetTempButton_Click);
            return;
            case 343:
            this.Heater2GetTempButton = ((System.Windows.Controls.Button)(target));
            this.Heater2GetTempButton.Click += new System.Windows.RoutedEventHandler(this.Heater2GetTempButton_Click);
            return;
            case 344:
            this.Heater2CheckTempButton = ((System.Windows.Controls.Button)(target));
            this.Heater2CheckTempButton.Click += new System.Windows.RoutedEventHandler(this.Heater2CheckTempButton_Click);
            return;
            case 345:
            this.Heater2CheckTempSpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 346:
            this.barcodeTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 347:
            this.ReadBottleBarcodeButton = ((System.Windows.Controls.Button)(target));
            this.ReadBottleBarcodeButton.Click += new System.Windows.RoutedEventHandler(this.BottleBarcodeReadButton_Click);
            return;
            case 348:
            this.ShowReadBottleBarcodeButton = ((System.Windows.Controls.Button)(target));
            this.ShowReadBottleBarcodeButton.Click += new System.Windows.RoutedEventHandler(this.BottleBarcodeShowButton_Click);
            return;
            case 349:
            this.CancelBottleBarcodeButton = ((System.Windows.Controls.Button)(target));
            this.CancelBottleBarcodeButton.Click += new System.Windows.RoutedEventHandler(this.CancelBottleBarcodeButton_Click);
            return;
            case 350:
            this.BottleReaderText = ((System.Windows.Controls.Label)(target));
            return;
            case 351:
            this.ReadCardBarcodeButton = ((System.Windows.Controls.Button)(target));
            this.ReadCardBarcodeButton.Click += new System.Windows.RoutedEventHandler(this.CardBarcodeReadButton_Click);
            return;
            case 352:
            this.ResetCardBarcodeButton = ((System.Windows.Controls.Button)(target));
            this.ResetCardBarcodeButton.Click += new System.Windows.RoutedEventHandler(this.ResetCardBarcodeButton_Click);
            return;
            case 353:
            this.CardReaderText = ((System.Windows.Controls.Label)(target));
            return;
            case 354:
            this.pumpsTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 355:
            this.VacuumPumpSimulateCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 356:
            this.VacuumPumpCreateButton = ((System.Windows.Controls.Button)(target));
            this.VacuumPumpCreateButton.Click += new System.Windows.RoutedEventHandler(this.VacuumPumpCreateButton_Click);
            return;
            case 357:
            this.VacuumPumpDeleteButton = ((System.Windows.Controls.Button)(target));
            this.VacuumPumpDeleteButton.Click += new System.Windows.RoutedEventHandler(this.VacuumPumpDeleteButton_Click);
            return;
            case 358:
            this.VacuumPumpInitButton = ((System.Windows.Controls.Button)(target));
            this.VacuumPumpInitButton.Click += new System.Windows.RoutedEventHandler(this.VacuumPumpInitButton_Click);
            return;
            case 359:
            this.VacuumPumpEnableButton = ((System.Windows.Controls.Button)(target));
            this.VacuumPumpEnableButton.Click += new System.Windows.RoutedEventHandler(this.VacuumPumpEnableButton_Click);
            return;
            case 360:
            this.VacuumPumpDisableButton = ((System.Windows.Controls.Button)(target));
            this.VacuumPumpDisableButton.Click += new System.Windows.RoutedEventHandler(this.VacuumPumpDisableButton_Click);
            return;
            case 361:
            this.VacuumPumpStateButton = ((System.Windows.Controls.Button)(target));
            this.VacuumPumpStateButton.Click += new System.Windows.RoutedEventHandler(this.VacuumPumpStateButton_Click);
            return;
            case 362:
            this.VacuumPumpPressureLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 363:
            this.VacuumPumpEnableLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 364:
            this.PressurePumpSimulateCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 365:
            this.PressurePumpCreateButton = ((System.Windows.Controls.Button)(target));
            this.PressurePumpCreateButton.Click += new System.Windows.RoutedEventHandler(this.PressurePumpCreateButton_Click);
            return;
            case 366:
            this.PressurePumpDeleteButton = ((System.Windows.Controls.Button)(target));
            this.PressurePumpDeleteButton.Click += new System.Windows.RoutedEventHandler(this.PressurePumpDeleteButton_Click);
            return;
            case 367:
            this.PressurePumpInitButton = ((System.Windows.Controls.Button)(target));
            this.PressurePumpInitButton.Click += new System.Windows.RoutedEventHandler(this.PressurePumpInitButton_Click);
            return;
            case 368:
            this.PressurePumpEnableButton = ((System.Windows.Controls.Button)(target));
            this.PressurePumpEnableButton.Click += new System.Windows.RoutedEventHandler(this.PressurePumpEnableButton_Click);
            return;
            case 369:
            this.PressurePumpDisableButton = ((System.Windows.Controls.Button)(target));
            this.PressurePumpDisableButton.Click += new System.Windows.RoutedEventHandler(this.PressurePumpDisableButton_Click);
            return;
            case 370:
            this.PressurePumpStateButton = ((System.Windows.Controls.Button)(target));
            this.PressurePumpStateButton.Click += new System.Windows.RoutedEventHandler(this.PressurePumpStateButton_Click);
            return;
            case 371:
            this.PressurePumpPressureLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 372:
            this.PressurePumpEnableLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 373:
            this.magnetsTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 374:
            this.MagnetsSimulateCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 375:
            this.Magnet1CreateButton = ((System.Windows.Controls.Button)(target));
            this.Magnet1CreateButton.Click += new System.Windows.RoutedEventHandler(this.Magnet1CreateButton_Click);
            return;
            case 376:
            this.Magnet1DeleteButton = ((System.Windows.Controls.Button)(target));
            this.Magnet1DeleteButton.Click += new System.Windows.RoutedEventHandler(this.Magnet1DeleteButton_Click);
            return;
            case 377:
            this.Magnet1InitButton = ((System.Windows.Controls.Button)(target));
            this.Magnet1InitButton.Click += new System.Windows.RoutedEventHandler(this.Magnet1InitButton_Click);
            return;
            case 378:
            this.Magnet1Position = ((System.Windows.Controls.TextBox)(target));
            return;
            case 379:
            this.Magnet1DelaySpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 380:
            this.Magnet1AbsoluteMotionCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 381:
            this.Magnet1Velocity = ((System.Windows.Controls.TextBox)(target));
            return;
            case 382:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Magnet1VelocityButton_Click);
            return;
            case 383:
            this.Magnet1MotionButton = ((System.Windows.Controls.Button)(target));
            this.Magnet1MotionButton.Click += new System.Windows.RoutedEventHandler(this.Magnet1MotionButton_Click);
            return;
            case 384:
            this.Magnet2CreateButton = ((System.Windows.Controls.Button)(target));
            this.Magnet2CreateButton.Click += new System.Windows.RoutedEventHandler(this.Magnet2CreateButton_Click);
            return;
            case 385:
            this.Magnet2DeleteButton = ((System.Windows.Controls.Button)(target));
            this.Magnet2DeleteButton.Click += new System.Windows.RoutedEventHandler(this.Magnet2DeleteButton_Click);
            return;
            case 386:
            this.Magnet2InitButton = ((System.Windows.Controls.Button)(target));
            this.Magnet2InitButton.Click += new System.Windows.RoutedEventHandler(this.Magnet2InitButton_Click);
            return;
            case 387:
            this.Magnet2Position = ((System.Windows.Controls.TextBox)(target));
            return;
            case 388:
            this.Magnet2DelaySpinner = ((ApiTestHarness.NumericUpDown)(target));
            return;
            case 389:
            this.Magnet2AbsoluteMotionCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 390:
            this.Magnet2MotionButton = ((System.Windows.Controls.Button)(target));
            this.Magnet2MotionButton.Click += new System.Windows.RoutedEventHandler(this.Magnet2MotionButton_Click);
            return;
            case 391:
            this.Magnet2Velocity = ((System.Windows.Controls.TextBox)(target));
            return;
            case 392:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Magnet2VelocityButton_Click);
            return;
            case 393:
            this.temperatureTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 394:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.GetTemperatureButtonClick);
            return;
            case 395:
            this.CardManifoldTemperatureLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 396:
            this.PumpManifoldTemperatureLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 397:
            this.IlluminationTemperatureLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 398:
            this.YMotionTemperatureLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 399:
            this.HmxTemperatureLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 400:
            this.SystemInterfaceTemperatureLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 401:
            this.Fan1High = ((System.Windows.Controls.CheckBox)(target));
            this.Fan1High.Checked += new System.Windows.RoutedEventHandler(this.Fan1High_Checked);
            this.Fan1High.Unchecked += new System.Windows.RoutedEventHandler(this.Fan1Low_Unchecked);
            return;
            case 402:
            this.Fan2On = ((System.Windows.Controls.CheckBox)(target));
            this.Fan2On.Checked += new System.Windows.RoutedEventHandler(this.Fan2On_Checked);
            this.Fan2On.Unchecked += new System.Windows.RoutedEventHandler(this.Fan2Off_Unchecked);
            return;
            case 403:
            this.Fan3High = ((System.Windows.Controls.CheckBox)(target));
            this.Fan3High.Checked += new System.Windows.RoutedEventHandler(this.Fan3High_Checked);
            this.Fan3High.Unchecked += new System.Windows.RoutedEventHandler(this.Fan3Low_Unchecked);
            return;
            case 404:
            this.opmTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 405:
            this.AmbientBaselineButton = ((System.Windows.Controls.Button)(target));
            this.AmbientBaselineButton.Click += new System.Windows.RoutedEventHandler(this.opmSetAmbientBaselineButton_Click);
            return;
            case 406:
            this.MeasureRedButton = ((System.Windows.Controls.Button)(target));
            this.MeasureRedButton.Click += new System.Windows.RoutedEventHandler(this.opmMeasureRedButton_Click);
            return;
            case 407:
            this.MeasureGreenButton = ((System.Windows.Controls.Button)(target));
            this.MeasureGreenButton.Click += new System.Windows.RoutedEventHandler(this.opmMeasureGreenButton_Click);
            return;
            case 408:
            this.MeasureBlueButton = ((System.Windows.Controls.Button)(target));
            this.MeasureBlueButton.Click += new System.Windows.RoutedEventHandler(this.opmMeasureBlueButton_Click);
            return;
            case 409:
            this.ReMeasureLedButton = ((System.Windows.Controls.Button)(target));
            this.ReMeasureLedButton.Click += new System.Windows.RoutedEventHandler(this.opmReMeasureLedButton_Click);
            return;
            case 410:
            this.OpmMeasuredWavelengthLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 411:
            this.OpmMeasuredPowerLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 412:
            this.WriteOpmCalibrationPointButton = ((System.Windows.Controls.Button)(target));
            this.WriteOpmCalibrationPointButton.Click += new System.Windows.RoutedEventHandler(this.opmWriteCalibrationPointButton_Click);
            return;
            case 413:
            this.OpmCalRefWavelengthLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 414:
            this.OpmCalRefWavelengthTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 415:
            this.OpmCalRefPowerLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 416:
            this.OpmCalRefPowerTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 417:
            this.OpmCalOpmMeasuredPowerLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 418:
            this.OpmCalMeasuredPowerTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 419:
            this.ClearOpmCalibrationPointButton = ((System.Windows.Controls.Button)(target));
            this.ClearOpmCalibrationPointButton.Click += new System.Windows.RoutedEventHandler(this.opmClearCalibrationPointButton_Click);
            return;
            case 420:
            this.ReadOpmCalibrationPointButton = ((System.Windows.Controls.Button)(target));
            this.ReadOpmCalibrationPointButton.Click += new System.Windows.RoutedEventHandler(this.opmReadCalibrationPointButton_Click);
            return;
            case 421:
            this.OpmRedLowRadioButton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 422:
            this.OpmRedHighRadioButton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 423:
            this.OpmGreenLowRadioButton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 424:
            this.OpmGreenHighRadioButton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 425:
            this.OpmBlueLowRadioButton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 426:
            this.OpmBlueHighRadioButton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 427:
            this.WriteOpmConfigButton = ((System.Windows.Controls.Button)(target));
            this.WriteOpmConfigButton.Click += new System.Windows.RoutedEventHandler(this.opmStoreConfigButton_Click);
            return;
            case 428:
            this.WriteOpmConfigSetButton = ((System.Windows.Controls.Button)(target));
            this.WriteOpmConfigSetButton.Click += new System.Windows.RoutedEventHandler(this.opmStoreConfigSetButton_Click);
            return;
            case 429:
            this.OpmWavelengthConfigTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 430:
            this.OpmResponsivityConfigTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 431:
            this.ReadOpmConfigButton = ((System.Windows.Controls.Button)(target));
            this.ReadOpmConfigButton.Click += new System.Windows.RoutedEventHandler(this.opmReadConfigButton_Click);
            return;
            case 432:
            this.StoredWavelengthLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 433:
            this.StoredResponsivityLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 434:
            this.ClearOpmResponsivityConfigButton = ((System.Windows.Controls.Button)(target));
            this.ClearOpmResponsivityConfigButton.Click += new System.Windows.RoutedEventHandler(this.opmClearResponsivityButton_Click);
            return;
            case 435:
            this.WriteOpmDateConfigButton = ((System.Windows.Controls.Button)(target));
            this.WriteOpmDateConfigButton.Click += new System.Windows.RoutedEventHandler(this.opmWriteDateConfigButton_Click);
            return;
            case 436:
            this.OpmConfigDatePicker = ((System.Windows.Controls.DatePicker)(target));
            return;
            case 437:
            this.ReadDateConfigButton = ((System.Windows.Controls.Button)(target));
            this.ReadDateConfigButton.Click += new System.Windows.RoutedEventHandler(this.opmReadDateConfigButton_Click);
            return;
            case 438:
            this.WriteOpmSerialNumberConfigButton = ((System.Windows.Controls.Button)(target));
            this.WriteOpmSerialNumberConfigButton.Click += new System.Windows.RoutedEventHandler(this.opmWriteSerialNumberConfigButton_Click);
            return;
            case 439:
            this.OpmSerialNumberConfigTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 440:
            this.ReadSerialNumberConfigButton = ((System.Windows.Controls.Button)(target));
            this.ReadSerialNumberConfigButton.Click += new System.Windows.RoutedEventHandler(this.opmReadSerialNumberConfigButton_Click);
            return;
            case 441:
            this.StatusTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
