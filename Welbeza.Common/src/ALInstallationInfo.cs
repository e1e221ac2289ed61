namespace Welbeza
{
    /// <summary>
    /// ALInstallationInfo contains Information about the WelbeZa Installation.
    /// </summary>
    public struct ALInstallationInfo
    {
        /// <summary>
        /// True if this is Web Service Machine.
        /// </summary>
        private bool m_IsWebServiceMachine;

        /// <summary>
        /// True if this is Solution Machine.
        /// </summary>
        private bool m_IsSolutionMachine;

        /// <summary>
        /// True if this is Cataloger batch machine.
        /// </summary>
        private bool m_IsCatalogerMachine;

        /// <summary>
        /// True if this is MP.
        /// </summary>
        private bool m_IsMediaProcessorIllustratorMachine;

        /// <summary>
        /// True if this is Media Processor InDesign Machine.
        /// </summary>
        private bool m_IsMediaProcessorInDesignMachine;

        /// <summary>
        /// True if this is Media Streaming Server Machine.
        /// </summary>
        private bool m_IsMediaStreamingMachine;

        /// <summary>
        /// True if this is Media Server Machine.
        /// </summary>
        private bool m_IsMediaServerMachine;

        /// <summary>
        /// True if this is FLV Generator Machine.
        /// </summary>
        private bool m_IsFLVGeneratorMachine;

        /// <summary>
        /// True if this is Media Generator Machine.
        /// </summary>
        private bool m_IsMediaGeneratorMachine;

        /// <summary>
        /// True if this is Image Processor Server Machine.
        /// </summary>
        private bool m_IsImageProcessorMachine;

        /// <summary>
        /// True if this is MS.
        /// </summary>
        private bool m_IsMSOfficeProcessorMachine;

        /// <summary>
        /// Initializes a new instance ofthe ALInstallationInfo.
        /// </summary>
        /// <param name="IsWebServiceMachine">True if machine is Web Service Machine.</param>
        /// <param name="IsSolutionMachine">True if machine is Solution Machine.</param>
        /// <param name="IsCatalogerMachine">True if machine is Cataloger Machine.</param>
        /// <param name="IsMediaProcessorIllustratorMachine">True if machine is Media Processor Illustrator Machine.</param>
        /// <param name="IsMediaProcessorInDesignMachine">True if machine is Media Processor InDesign Machine.</param>
        /// <param name="IsMediaStreamingMachine">True if machine is Media Streaming Machine.</param>
        /// <param name="IsFLVGeneratorMachine">True if machine is FLV Generator Machine.</param>
        /// <param name="IsMediaGeneratorMachine">True if machine is Media Generator Machine.</param>
        /// <param name="IsMediaServerMachine">True if machine is Media Server Machine.</param>
        /// <param name="IsImageProcessorMachine">True if machine is Image Processor Machine.</param>
        /// <param name="IsMSOfficeProcessorMachine">True if machine is MS Office Processor Machine.</param>
        public ALInstallationInfo(bool IsWebServiceMachine, bool IsSolutionMachine, bool IsCatalogerMachine,
                                  bool IsMediaProcessorIllustratorMachine, bool IsMediaProcessorInDesignMachine, bool IsMediaStreamingMachine,
                                  bool IsFLVGeneratorMachine, bool IsMediaGeneratorMachine, bool IsMediaServerMachine, bool IsImageProcessorMachine, bool IsMSOfficeProcessorMachine)
        {
            // Parameters are assigned by name, but callers pass them by position. Media server
            // comes after media generator in the parameter list, so keep that order in mind when
            // adding or moving arguments.
            this.m_IsWebServiceMachine = IsWebServiceMachine;
            this.m_IsSolutionMachine = IsSolutionMachine;
            this.m_IsCatalogerMachine = IsCatalogerMachine;
            this.m_IsMediaProcessorInDesignMachine = IsMediaProcessorInDesignMachine;
            this.m_IsMediaProcessorIllustratorMachine = IsMediaProcessorIllustratorMachine;
            this.m_IsMediaStreamingMachine = IsMediaStreamingMachine;
            this.m_IsMediaServerMachine = IsMediaServerMachine;
            this.m_IsFLVGeneratorMachine = IsFLVGeneratorMachine;
            this.m_IsMediaGeneratorMachine = IsMediaGeneratorMachine;
            this.m_IsImageProcessorMachine = IsImageProcessorMachine;
            this.m_IsMSOfficeProcessorMachine = IsMSOfficeProcessorMachine;
        }
        /// <summary>
        /// Returns if this is Web Service machine.
        /// </summary>
        public bool IsWebServiceMachine
        {
            get
            {
                return m_IsWebServiceMachine;
            }
        }

        /// <summary>
        /// Returns if this is Solution machine.
        /// </summary>
        public bool IsSolutionMachine
        {
            get
            {
                return m_IsSolutionMachine;
            }
        }

        /// <summary>
        /// Returns if this is Cataloger Machine.
        /// </summary>
        public bool IsCatalogerMachine
        {
            get
            {
                return m_IsCatalogerMachine;
            }
        }

        /// <summary>
        /// Returns if this is MediaProcessorIllustrator Machine.
        /// </summary>
        public bool IsMediaProcessorIllustratorMachine
        {
            get
            {
                return m_IsMediaProcessorIllustratorMachine;
            }
        }

        /// <summary>
        /// Returns if this is MediaProcessorInDesign Machine.
        /// </summary>
        public bool IsMediaProcessorInDesignMachine
        {
            get
            {
                return m_IsMediaProcessorInDesignMachine;
            }
        }

        /// <summary>
        /// Returns if this is Media Streaming Server Machine.
        /// </summary>
        public bool IsMediaStreamingMachine
        {
            get
            {
                return m_IsMediaStreamingMachine;
            }
        }
        /// <summary>
        /// Returns if this is Media Server Machine.
        /// </summary>
        public bool IsMediaServerMachine
        {
            get
            {
                return m_IsMediaServerMachine;
            }
        }
        /// <summary>
        /// Returns if this is FLV Generator Machine.
        /// </summary>
        public bool IsFLVGeneratorMachine
        {
            get
            {
                return m_IsFLVGeneratorMachine;
            }
        }

        /// <summary>
        /// Returns if this is Media Generator Machine.
        /// </summary>
        public bool IsMediaGeneratorMachine
        {
            get
            {
                return m_IsMediaGeneratorMachine;
            }
        }

        /// <summary>
        /// Returns if this is Image Processor Machine.
        /// </summary>
        public bool IsImageProcessorMachine
        {
            get
            {
                return m_IsImageProcessorMachine;
            }
        }

        /// <summary>
        /// Returns if this is MS Office Processor Machine.
        /// </summary>
        public bool IsMSOfficeProcessorMachine
        {
            get
            {
                return m_IsMSOfficeProcessorMachine;
            }
        }
    }
}
